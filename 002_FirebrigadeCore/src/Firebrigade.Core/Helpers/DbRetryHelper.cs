/*
 * Runs SQLite work up to three times, retrying only when SQLite reports the database busy or
 * locked. The void and Task overloads wrap the caller's delegate into one that returns true, so
 * one generic loop serves both. The synchronous loop blocks the thread between attempts, and the
 * async loop awaits a delay instead. Any other exception, or a busy error on the third attempt,
 * reaches the caller unchanged.
 */
using SQLite;

namespace Firebrigade.Core.Helpers;

public static class DbRetryHelper
{
    private const int MaxAttempts = 3;
    private static readonly Func<int, TimeSpan> Delay = RetryPolicy.LinearBackoff(TimeSpan.FromMilliseconds(100));

    public static void ExecuteWithRetry(Action action) => ExecuteWithRetry(() => { action(); return true; });

    public static T ExecuteWithRetry<T>(Func<T> func)
    {
        // The loop has no exit condition: it ends on a return, or when the filter stops matching
        // at attempt 3 and lets the exception through, so Delay is only ever called with 1 or 2.
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                return func();
            }
            catch (SQLiteException ex) when (IsTransient(ex) && attempt < MaxAttempts)
            {
                Thread.Sleep(Delay(attempt));
            }
        }
    }

    public static Task ExecuteWithRetryAsync(Func<Task> func) => ExecuteWithRetryAsync(async () => { await func().ConfigureAwait(false); return true; });

    public static async Task<T> ExecuteWithRetryAsync<T>(Func<Task<T>> func)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                return await func().ConfigureAwait(false);
            }
            catch (SQLiteException ex) when (IsTransient(ex) && attempt < MaxAttempts)
            {
                await Task.Delay(Delay(attempt)).ConfigureAwait(false);
            }
        }
    }

    // "database is locked" / busy: another connection holds the file for a moment.
    private static bool IsTransient(SQLiteException ex) => ex.Result is SQLite3.Result.Busy or SQLite3.Result.Locked;
}
