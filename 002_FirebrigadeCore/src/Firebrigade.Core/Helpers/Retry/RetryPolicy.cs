/*
 * Runs an async action up to maxAttempts times, passing it the 1-based attempt number. Between
 * failed attempts it waits according to a delay strategy, and it rethrows the last failure once
 * attempts run out. The static factories build common delay strategies.
 */
namespace Firebrigade.Core.Helpers;

public static class RetryPolicy
{
    public static async Task ExecuteAsync(
        Func<int, Task> action,
        int maxAttempts,
        Func<int, TimeSpan> delayStrategy,
        Action<Exception, int>? onRetry = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(action);
        ArgumentNullException.ThrowIfNull(delayStrategy);
        if (maxAttempts <= 0) throw new ArgumentOutOfRangeException(nameof(maxAttempts), "Must be greater than 0.");

        Exception? lastException = null;

        for (var attempt = 1; attempt <= maxAttempts; attempt++)
        {
            // Cancellation is checked before every attempt, including the first.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                await action(attempt).ConfigureAwait(false);
                return;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is not retried and does not trigger onRetry; it propagates at once.
                throw;
            }
            catch (Exception ex)
            {
                lastException = ex;
                // onRetry runs on every failure, including the final one, before the code decides
                // whether to wait.
                onRetry?.Invoke(ex, attempt);

                // There is no wait after the final attempt, so a strategy is only asked for
                // attempts 1 to maxAttempts - 1.
                if (attempt < maxAttempts)
                {
                    var delay = delayStrategy(attempt);
                    // A zero or negative delay skips waiting; a positive delay can be cut short by
                    // cancellation.
                    if (delay > TimeSpan.Zero)
                        await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        // This line is reached only after every attempt has failed, so lastException is set.
        throw lastException!;
    }

    /// <summary>
    /// With a 1-second base, attempts 1, 2 and 3 give waits of 1, 2 and 3 seconds.
    /// </summary>
    public static Func<int, TimeSpan> LinearBackoff(TimeSpan baseDelay) => attempt => baseDelay * attempt;

    /// <summary>
    /// With a 1-second base, attempts 1 to 4 give waits of 1, 2, 4 and 8 seconds.
    /// </summary>
    public static Func<int, TimeSpan> ExponentialBackoff(TimeSpan baseDelay) => attempt => baseDelay * (int)Math.Pow(2, attempt - 1);

    public static Func<int, TimeSpan> FixedDelay(TimeSpan delay) => _ => delay;
}
