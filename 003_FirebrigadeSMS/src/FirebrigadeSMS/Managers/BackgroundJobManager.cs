/*
 * Runs two repeating background loops: log dispatch about once an hour and an app version check
 * about once a day. Each loop runs on a thread-pool task and is stopped through its own
 * CancellationTokenSource. One lock guards both token fields. While a loop's source is set, its
 * Start call does nothing, and its Stop call cancels, disposes and clears the source. Each
 * preference flag is read only when its loop starts, and the loop services are resolved from the
 * provider inside the task.
 */
#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.Managers;

[SupportedOSPlatform("android28.0")]
[AutoInjectable<IBackgroundJobManager>(Lifetime = ServiceLifetime.Singleton)]
public class BackgroundJobManager : IBackgroundJobManager
{
    private readonly IServiceProvider _provider;
    private readonly IPreferenceStore _preferenceStore;
    private readonly object _lock = new();
    private CancellationTokenSource? _logCts;
    private CancellationTokenSource? _versionCts;

    public BackgroundJobManager(IServiceProvider provider, IPreferenceStore preferenceStore)
    {
        _provider = provider;
        _preferenceStore = preferenceStore;
    }

    public void StartLogDispatch()
    {
        lock (_lock)
        {
            // A non-null source means the log loop is already running, so this manager holds at
            // most one log loop at a time.
            if (_logCts is not null) return;
            // Setting the preference later does not stop a loop that is already running; that
            // takes StopLogDispatch or RestartAll.
            if (_preferenceStore.GetValue("PrefsDisableAutoLogSending", false))
                return;
            _logCts = new CancellationTokenSource();
            var token = _logCts.Token;
            // The token is copied into a local before the task starts, so the loop keeps its own
            // token after Stop clears the field.
            _ = Task.Run(() => RunLogDispatchAsync(token));
        }
    }

    public void StopLogDispatch()
    {
        lock (_lock)
        {
            // Cancel runs before Dispose so the loop's token is already cancelled when the source
            // is released.
            _logCts?.Cancel();
            _logCts?.Dispose();
            _logCts = null;
        }
    }

    public void StartVersionCheck()
    {
        lock (_lock)
        {
            if (_versionCts is not null) return;
            if (_preferenceStore.GetValue("PrefsDisablePeriodicAutoAppVersionCheck", false))
                return;
            _versionCts = new CancellationTokenSource();
            var token = _versionCts.Token;
            _ = Task.Run(() => RunVersionCheckAsync(token));
        }
    }

    public void StopVersionCheck()
    {
        lock (_lock)
        {
            _versionCts?.Cancel();
            _versionCts?.Dispose();
            _versionCts = null;
        }
    }

    /// <summary>
    /// The stops run first so each Start finds a null field and reads its preference again; each
    /// call takes the lock on its own.
    /// </summary>
    public void RestartAll()
    {
        StopLogDispatch();
        StopVersionCheck();
        StartLogDispatch();
        StartVersionCheck();
    }

    private async Task RunLogDispatchAsync(CancellationToken token)
    {
        var logSyncService = _provider.GetRequiredService<ILogSyncService>();
        var analytics = _provider.GetRequiredService<IAnalytics>();
        while (!token.IsCancellationRequested)
        {
            try
            {
                // The linked source is cancelled either by a Stop on the outer token or by the
                // five-minute timer, whichever comes first.
                using var dispatchCts = CancellationTokenSource.CreateLinkedTokenSource(token);
                dispatchCts.CancelAfter(TimeSpan.FromMinutes(5));
                await logSyncService.DispatchLogsAsync(dispatchCts.Token, TimeSpan.FromMinutes(5));
                // Only the outer token can end this wait, so a stop during the hour lands in the
                // first catch.
                await Task.Delay(TimeSpan.FromHours(1), token);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                analytics.PublishInfo("Log sync task cancelled.");
                break;
            }
            catch (OperationCanceledException)
            {
                // After a timeout the loop goes straight to the next dispatch, because the hourly
                // delay that follows the dispatch was skipped.
                analytics.PublishInfo("Log sync timed out.");
            }
            catch (Exception ex)
            {
                analytics.TrackException(ex);
                // A failed dispatch waits its hour too, rather than retrying at once.
                await Task.Delay(TimeSpan.FromHours(1), token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            }
        }
    }

    private async Task RunVersionCheckAsync(CancellationToken token)
    {
        var analytics = _provider.GetRequiredService<IAnalytics>();
        var appVersionManager = _provider.GetRequiredService<IAppVersionControlManager>();
        while (!token.IsCancellationRequested)
        {
            try
            {
                await appVersionManager.AppVersionCheckAsync();
                await Task.Delay(TimeSpan.FromDays(1), token);
            }
            catch (TaskCanceledException)
            {
                analytics.PublishInfo("Version check cancelled.");
            }
            catch (Exception ex)
            {
                analytics.TrackException(ex);
                // A failed check waits its day too, rather than retrying at once.
                await Task.Delay(TimeSpan.FromDays(1), token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            }
        }
    }
}
