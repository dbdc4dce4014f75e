/*
 * Turns an incoming alarm trigger into one owned, running alarm. TryToOpenAlertActivityAsync
 * records the alarm through the message bus to get its id, then claims ownership through
 * StartActiveAlarm, wakes the screen and shows a periodic notification. It opens the alert
 * activity directly or leaves that to the notification, depending on foreground state and
 * permissions, and then runs the station distance check. _activeAlertId and
 * _highestAcceptedAlertId are the shared state, and they are read and changed only under
 * _activeAlarmLock. Ids below the highest accepted one are rejected as stale, and every stop path
 * clears the active id before StopActiveAlarmCore cancels the auto-stop timer and the outputs.
 * Timers, the station condition and the background distance check each carry their own alert id,
 * so they act only while that id still owns the alarm.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Telecom;
using Android.Telephony.Data;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Commands;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using FirebrigadeSMS.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Wolverine;

namespace FirebrigadeSMS.Services;

/// <summary>
/// Registered as a singleton because the ownership fields only work if every caller shares one
/// instance.
/// </summary>
[AutoInjectable<IActiveAlarmService>(Lifetime = Microsoft.Extensions.DependencyInjection.ServiceLifetime.Singleton)]
[System.Runtime.Versioning.SupportedOSPlatform("android28.0")]
public class ActiveAlarmService : IActiveAlarmService
{
    /// <summary>
    /// Number of attempts for opening the alert, passed as maxAttempts; RetryDelay is the 500 ms
    /// base given to the linear backoff.
    /// </summary>
    private const int RetryCount = 3;
    private const int RetryDelay = 500;

    private readonly IAnalytics _analytics;
    private readonly IPreferenceStore _preferenceStore;
    private readonly IVibrationManager vibrationManager;
    private readonly IFlashlightManager flashlightManager;
    private readonly IRingManager ringManager;
    private readonly INotificationManager _appNotificationManager;
    private IMessageBus _messageBus;
    private readonly ILocationService _locationService;

    private IAlertStateManager _alertStateManager;

    /// <summary>
    /// The handler and its posted callback are both kept so a reschedule or a stop can remove the
    /// pending auto-stop before it fires.
    /// </summary>
    private Handler? autoStopHandler;
    private Action? stopAction;
    private readonly object _activeAlarmLock = new();
    /// <summary>
    /// Id of the alert that currently owns vibration, flashing and ringing; 0 means no alert owns
    /// them.
    /// </summary>
    private long _activeAlertId;
    /// <summary>
    /// Highest id StartActiveAlarm has accepted; it is never lowered, so a stopped alert cannot be
    /// restarted by a late duplicate trigger.
    /// </summary>
    private long _highestAcceptedAlertId;

    public ActiveAlarmService(
        IAnalytics analytics,
        IPreferenceStore preferenceStore,
        IVibrationManager vibrationManager,
        IFlashlightManager flashlightManager,
        IRingManager ringManager,
        INotificationManager appNotificationManager,
        IMessageBus messageBus,
        ILocationService locationService,
        IAlertStateManager alertStateManager)
    {
        _analytics = analytics;
        _preferenceStore = preferenceStore;
        this.vibrationManager = vibrationManager;
        this.flashlightManager = flashlightManager;
        this.ringManager = ringManager;
        _appNotificationManager = appNotificationManager;
        _messageBus = messageBus;
        _alertStateManager = alertStateManager;
        _locationService = locationService;
    }

    /// <summary>
    /// Retries only help while TryToOpenAlertActivityAsync still throws, which it does only before
    /// an alert id exists; later failures are swallowed there, so the wrapper sees success.
    /// </summary>
    public async Task TryToOpenAlertActivityWithRetryAsync(Context ctx, string alarmIniciator, string? phoneNumber, string alertMessage)
    {
        await RetryPolicy.ExecuteAsync(
            async (attempt) =>
            {
                _analytics.PublishInfo("TryToOpenAlertActivity - Attempt", new { attempt, maxRetries = RetryCount, retryDelay = RetryDelay });
                await TryToOpenAlertActivityAsync(ctx, alarmIniciator, phoneNumber, alertMessage);
            },
            maxAttempts: RetryCount,
            delayStrategy: RetryPolicy.LinearBackoff(TimeSpan.FromMilliseconds(RetryDelay)),
            onRetry: (ex, attempt) =>
            {
                _analytics.TrackException(ex, $"TryToOpenAlertActivity attempt {attempt} failed");
                // When the callback reports the last allowed attempt, a second exception entry
                // marks that no more retries follow.
                if (attempt == RetryCount)
                {
                    _analytics.TrackException(ex, "Final retry attempt failed, giving up");
                }
            });
    }

    public async Task TryToOpenAlertActivityAsync(Context ctx, string alarmIniciator, string? phoneNumber, string alertMessage)
    {
        long alertId = 0;
        try
        {
            // If the context check throws, alertId is still 0, so the catch below rethrows and the
            // retry wrapper can try again.
            var validContext = ctx.GetRequiredValueOfType<Context>(nameof(ctx));

            var command = new AddAlarmCommand(phoneNumber, alertMessage);
            // Creates the alarm record; from here on alertId is non-zero and any exception is only
            // logged.
            alertId = await _messageBus.InvokeAsync<long>(command);
            _analytics.PublishInfo(
                "alarm.trigger.received",
                new { alertId, iniciator = alarmIniciator });

            // False means a newer alert was already accepted, or this id was accepted and later
            // stopped; nothing is shown for it.
            if (!StartActiveAlarm(alertId))
            {
                _analytics.PublishInfo(
                    "alarm.trigger.stale",
                    new { alertId, iniciator = alarmIniciator });
                return;
            }

            WakeDevice(validContext, alarmIniciator);
            _appNotificationManager.ShowPeriodicAlertNotification(alertId, phoneNumber, alertMessage);

            var isInForeground = FirebrigadeSMS.App.Android.App.IsOnForeground;
            // Notification permission must be granted at runtime only from Android 13 (API 33);
            // older versions count as granted.
            var hasNotificationPermission = !OperatingSystem.IsAndroidVersionAtLeast(33)
                || PermissionHelper.HasPermission(validContext, Android.Manifest.Permission.PostNotifications);
            // Full-screen access is useful only when notifications can be posted at all.
            var hasFullScreenIntentAccess = hasNotificationPermission
                && PermissionHelper.HasFullScreenIntentPermission(validContext);
            // A direct start from the background is used only as a fallback when the full-screen
            // notification cannot open the activity, e.g. in background with overlay allowed but
            // no full-screen access gives true.
            var canStartActivityFromBackground = !hasFullScreenIntentAccess
                && PermissionHelper.HasOverlayPermission(validContext);

            if (isInForeground || canStartActivityFromBackground)
            {
                // Ownership is checked again because a stop or a newer alert may have taken over
                // since StartActiveAlarm returned; returning here also skips the distance check.
                lock (_activeAlarmLock)
                {
                    if (_activeAlertId != alertId)
                    {
                        return;
                    }

                    _analytics.PublishInfo(
                        "Opening alert activity directly.",
                        new
                        {
                            alertId,
                            iniciator = alarmIniciator,
                            isInForeground,
                            canStartActivityFromBackground
                        });
                    var extras = new Bundle();
                    extras.PutLong("AlertRecordId", alertId);
                    extras.PutString("message", alertMessage);
                    extras.PutString("phone", phoneNumber);
                    extras.PutString("isNotificationStart", "false");

                    var alertPageIntent = new Intent(validContext, typeof(FirebrigadeSMS.App.Android.AlertActivity));
                    alertPageIntent.PutExtras(extras);
                    // NewTask is needed because the context may not be an activity; ClearTop
                    // reuses an existing AlertActivity instead of stacking another.
                    alertPageIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);

                    // Alert state is reset and the preference written before the activity starts,
                    // so the activity reads the new state and not the previous alert's.
                    _alertStateManager.Reset();
                    _preferenceStore.SetValue("current_alert_state", "alarm_stop");

                    validContext.StartActivity(alertPageIntent);
                }
            }
            else
            {
                _analytics.PublishInfo(
                    hasFullScreenIntentAccess
                        ? "App is in background. Alert activity will be opened by the full-screen notification."
                        : hasNotificationPermission
                            ? "Full-screen and overlay access are disabled. The alert remains available as a heads-up notification."
                            : "Notification and overlay access are disabled. Alert UI cannot be opened from the background.",
                    new
                    {
                        alertId,
                        iniciator = alarmIniciator,
                        hasFullScreenIntentAccess,
                        hasNotificationPermission
                    });
            }
            

            var isStationLocationDefined = AlarmHelper.IsFirestationLocationSet(_preferenceStore);
            if (isStationLocationDefined)
            {
                var stopAlarmAtStation = _preferenceStore.GetValue<bool>("PrefsStopActiveAlarmAtStation", false);
                // The condition stops only this alert id, so it returns false and does nothing
                // once another alert owns the alarm or it was already stopped.
                Func<bool>? stationStopCondition = stopAlarmAtStation
                    ? () => TryStopActiveAlarm(alertId, "Device remained at the station for five seconds.")
                    : null;

                Task distanceCheckTask;
                // The ownership check and the start of the distance check happen under the lock so
                // a stop cannot slip in between; the task is awaited outside it because C# forbids
                // await inside lock.
                lock (_activeAlarmLock)
                {
                    if (_activeAlertId != alertId)
                    {
                        return;
                    }

                    distanceCheckTask = _locationService.StartPeriodicDistanceCheckAsync(alertId, stationStopCondition);
                }

                await distanceCheckTask;
            }
            else
            {
                _analytics.PublishInfo("Firestation location is not set.", null);                
            }
        }
        catch (Exception e)
        {
            // Every failure is logged here, and only a failure before the record exists reaches
            // the retry wrapper.
            _analytics.TrackException(e);
            // Once the alarm record exists, a retry would add another one and restart the alarm under a new id.
            if (alertId == 0)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Accepts an alert id and starts outputs for it, returning whether the id now owns the alarm.
    /// With the highest accepted id at 5, id 4 returns false. Id 5 returns true only while 5 is
    /// still active. Id 6 is accepted. The whole decision runs under the lock so concurrent
    /// triggers cannot both claim ownership.
    /// </summary>
    public bool StartActiveAlarm(long alarmId)
    {
        try
        {
            lock (_activeAlarmLock)
            {
                if (alarmId < _highestAcceptedAlertId)
                {
                    return false;
                }

                // A repeat of the accepted id only confirms ownership; the check on 0 keeps a
                // first call with id 0 from being treated as a repeat.
                if (alarmId == _highestAcceptedAlertId && _highestAcceptedAlertId != 0)
                {
                    return _activeAlertId == alarmId;
                }

                var previousAlertId = _activeAlertId;
                _highestAcceptedAlertId = alarmId;
                _activeAlertId = alarmId;

                // When outputs are already running for an earlier alert, they are handed over
                // instead of restarted: the auto-stop is rescheduled for the new id and
                // distance-based ringing is re-evaluated.
                if (AlarmHelper.IsActiveAlertActive(_preferenceStore))
                {
                    ScheduleAutoStop(alarmId);

                    if (_preferenceStore.GetValue<bool>("PrefsEnableDistanceCheckForAlert", false))
                    {
                        TryToActivateRingingWithDistanceCheck(alarmId);
                    }

                    _analytics.PublishInfo(
                        "alarm.ownership.transferred",
                        new { previousAlertId = previousAlertId == 0 ? (long?)null : previousAlertId, alertId = alarmId });
                    return true;
                }

                // Silent mode still makes this id the active one and returns true, but starts no
                // outputs and schedules no auto-stop.
                if (_preferenceStore.GetValue<bool>("silent_mode", false))
                {
                    _analytics.PublishInfo(
                        "alarm.skipped",
                        new { alertId = alarmId, reason = "silent-mode" });
                    return true;
                }

                _analytics.PublishInfo("alarm.started", new { alertId = alarmId });

                var enableDistanceCheckForAlert = _preferenceStore.GetValue<bool>("PrefsEnableDistanceCheckForAlert", false);

                // Each starter skips itself when disabled in preferences or already running, so
                // repeated calls do not double outputs.
                TryActivateVibrations();
                TryActivateFlashing();                

                if (!enableDistanceCheckForAlert)
                {
                    TryActivateRinging();
                }
                else
                {
                    TryToActivateRingingWithDistanceCheck(alarmId);
                }

                // Scheduled last, after the outputs are started, and replaces any earlier timer so
                // only this id's timer remains.
                ScheduleAutoStop(alarmId);
                return true;
            }
        }
        catch (Exception e)
        {
            _analytics.TrackException(e);
            throw;
        }
    }

    /// <summary>
    /// Stops whatever alert is active, with no id check; the highest accepted id is kept, so the
    /// same id cannot start again.
    /// </summary>
    public void StopActiveAlarm(string stopReason)
    {
        try
        {
            lock (_activeAlarmLock)
            {
                var stoppedAlertId = _activeAlertId;
                _activeAlertId = 0L;
                StopActiveAlarmCore(stoppedAlertId, stopReason);
            }
        }
        catch (Exception e)
        {
            _analytics.TrackException(e);
            throw;
        }
    }

    /// <summary>
    /// Compare-and-clear stop used by the auto-stop timer and the station condition, so a callback
    /// belonging to an older alert cannot stop a newer one.
    /// </summary>
    public bool TryStopActiveAlarm(long expectedAlertId, string stopReason)
    {
        try
        {
            lock (_activeAlarmLock)
            {
                if (_activeAlertId != expectedAlertId)
                {
                    _analytics.PublishInfo(
                        "alarm.stop.skipped",
                        new
                        {
                            alertId = expectedAlertId,
                            activeAlertId = _activeAlertId == 0 ? (long?)null : _activeAlertId,
                            stopReason
                        });
                    return false;
                }

                _activeAlertId = 0L;
                StopActiveAlarmCore(expectedAlertId, stopReason);
                return true;
            }
        }
        catch (Exception e)
        {
            _analytics.TrackException(e);
            throw;
        }
    }

    /// <summary>
    /// Callers hold _activeAlarmLock and have already cleared _activeAlertId. Each output is
    /// stopped only if its preference flag says it is running, and an id of 0 is logged as null.
    /// </summary>
    private void StopActiveAlarmCore(long alertId, string stopReason)
    {
        _analytics.PublishInfo(
            "alarm.stopped",
            new { alertId = alertId == 0 ? (long?)null : alertId, stopReason });
        _appNotificationManager.StopPeriodicAlertNotification(alertId);

        // Removes the pending auto-stop so it cannot fire later against a following alert.
        if (stopAction != null)
        {
            autoStopHandler?.RemoveCallbacks(stopAction);
            stopAction = null;
        }

        bool isVibrating = AlarmHelper.GetIsVibrating(_preferenceStore);
        bool isFlashing = AlarmHelper.GetIsFlashing(_preferenceStore);
        bool isRinging = AlarmHelper.GetIsRinging(_preferenceStore);

        if (isVibrating)
        {
            vibrationManager.StopVibrating();
        }

        if (isFlashing)
        {
            flashlightManager.StopFlashing();
        }

        if (isRinging)
        {
            ringManager.StopRinging();
        }
    }

    /// <summary>
    /// Vibration starts only if the "vibrations" preference (default true) is on and the flag does
    /// not already report vibrating.
    /// </summary>
    private void TryActivateVibrations()
    {
        try
        {
            _analytics.PublishInfo("Try to activate vibrations.");
            bool isVibrating = AlarmHelper.GetIsVibrating(_preferenceStore);
            var enableVibrations = _preferenceStore.GetValue<bool>("vibrations", true);

            if (!enableVibrations || isVibrating)
            {
                _analytics.PublishInfo("Skip activate vibrations.", new { enableVibrations, isVibrating });
                return;
            }

            vibrationManager.StartVibrating();
        }
        catch (Exception e)
        {
            _analytics.TrackException(e);
            throw;
        }
    }

    /// <summary>
    /// Flashing follows the same rule as vibration, with the "lightFlash" preference, default true.
    /// </summary>
    private void TryActivateFlashing()
    {
        try
        {
            _analytics.PublishInfo("Try to activate flashing.");
            bool isFlashing = AlarmHelper.GetIsFlashing(_preferenceStore);
            var enableFlash = _preferenceStore.GetValue<bool>("lightFlash", true);
            if (!enableFlash || isFlashing)
            {
                _analytics.PublishInfo("Skip activate flashing.", new { enableFlash, isFlashing });
                return;
            }

            flashlightManager.StartFlashing();
        }
        catch (Exception e)
        {
            _analytics.TrackException(e);
            throw;
        }
    }    

    /// <summary>
    /// Ringing follows the same rule, with the "sounds" preference, default true; it is also
    /// reached from the background distance check through TryActivateRingingIfAlertIsActive.
    /// </summary>
    private void TryActivateRinging()
    {
        try
        {
            _analytics.PublishInfo("Try to activate ringing.");
            bool isRinging = AlarmHelper.GetIsRinging(_preferenceStore);
            var enableSounds = _preferenceStore.GetValue<bool>("sounds", true);
            if (!enableSounds || isRinging)
            {
                _analytics.PublishInfo("Skip activate flashing.", new { enableSounds, isRinging });
                return;
            }

            ringManager.StartRinging();
        }
        catch (Exception e)
        {
            _analytics.TrackException(e);
            throw;
        }
    }

    /// <summary>
    /// Keeps at most one pending auto-stop; the previous callback is removed before a new handler
    /// is created.
    /// </summary>
    private void ScheduleAutoStop(long alertId)
    {
        try
        {
            if (stopAction != null)
            {
                autoStopHandler?.RemoveCallbacks(stopAction);
                stopAction = null;
            }

            var autoStoptMinutes = _preferenceStore.GetValue<int>("alarm_stop", AlarmHelper.DefaultAlarmStopTime);

            // It should never happen, but we want to be safe
            if (autoStoptMinutes <= 0)
            {
                _analytics.PublishInfo("Setup automatic alarm stop is undefined - auto value was applied.", new { autoStoptMinutes });
                // A non-positive setting falls back to 2 minutes, so the alarm still ends on its
                // own.
                autoStoptMinutes = 2;
            }

            _analytics.PublishInfo("Try to setup automatic alarm stop.", new { autoStoptMinutes });
            var currentAlarmSheduled = DateTimeOffset.UtcNow;
            var stopReason = $"Automatic alarm stop after {autoStoptMinutes} minutes. Sheduled date: {currentAlarmSheduled}";
            // The callback captures this alertId, so it stops only the alert it was scheduled for.
            stopAction = () => TryStopActiveAlarm(alertId, stopReason);

            // The main looper is preferred so the callback runs on the UI thread; the current
            // thread's looper is only a fallback.
            var looper = Looper.MainLooper ?? Looper.MyLooper();
            var validLooper = looper.GetRequiredValueOfType<Looper>("Looper.MainLooper ?? Looper.MyLooper()");

            autoStopHandler = new Handler(validLooper);
            // Minutes become milliseconds, e.g. 5 minutes gives 5 * 60 * 1000 = 300000 ms.
            autoStopHandler.PostDelayed(stopAction, autoStoptMinutes * 60 * 1000);
        }
        catch (Exception e)
        {
            _analytics.TrackException(e);
            throw;
        }
    }

    private void WakeDevice(Context context, string alarmIniciator)
    {
        try
        {
            var powerManager = context.GetSystemService(Context.PowerService)
                .GetRequiredValueOfType<PowerManager>("context.GetSystemService(Context.PowerService)");

            // The wake lock is taken only while the screen is off; an interactive device is left
            // alone.
            if (powerManager.IsInteractive == false)
            {
                _analytics.PublishInfo("Try to wakeup device.", new { alarmIniciator });
                using (var wakeLock = powerManager.NewWakeLock(
                    WakeLockFlags.ScreenBright | WakeLockFlags.AcquireCausesWakeup,
                    "hasiciSMS:notificationLock"))
                {
                    // The timed Acquire lets the system release the lock after 5000 ms, so nothing
                    // here has to release it.
                    wakeLock?.Acquire(5000);
                }
            }
            else
            {
                _analytics.PublishInfo("Try to wakeup device was skipped.", new { alarmIniciator });
            }
        }
        catch (Exception e)
        {
            _analytics.TrackException(e);
            throw;
        }
    }

    /// <summary>
    /// This method is used when we need to reach the user even if he has no LTE connection.
    /// We use the alarm manager to start the broadcast receiver.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="alarmIniciator"></param>
    private void TryToUseAlternativeAlermBroadcastReceiver(Context context, string alarmIniciator, string? phoneNumber, string message, long alertId)
    {
        try
        {
            _analytics.PublishInfo("Try to use alternative alarm broadcast receiver.", new { alarmIniciator });

            var receiverExtras = new Bundle();
            receiverExtras.PutString("phone", phoneNumber);
            receiverExtras.PutString("message", message);
            receiverExtras.PutLong("AlertRecordId", alertId);

            // The receiver gets the same phone, message and record id extras as the alert
            // activity.
            var intent = new Intent(context, typeof(FirebrigadeSMS.App.Android.AlternativeAlarmReceiver));
            intent.PutExtras(receiverExtras);

            // Android 12 (API 31) and later require a mutability flag on PendingIntent, so
            // Immutable is used there and CancelCurrent on older versions.
            var flags = Build.VERSION.SdkInt >= BuildVersionCodes.S
                ? PendingIntentFlags.Immutable
                : PendingIntentFlags.CancelCurrent;

            var pi = PendingIntent.GetBroadcast(context, 0, intent, flags)
                .GetRequiredValueOfType<PendingIntent>("pi");

            var alermService = context
                .GetSystemService(Context.AlarmService)
                .GetRequiredValueOfType<AlarmManager>("context.GetSystemService(Context.AlarmService)");

            // The trigger time is the current elapsed realtime, so the alarm is already due and
            // wakes the device to deliver the broadcast at once.
            alermService?.Set(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime(), pi);
        }
        catch (Exception e)
        {
            // Failures are logged and not rethrown.
            _analytics.TrackException(e, "Start alternative alarm failed " + alarmIniciator);
        }
    }

    /// <summary>
    /// The preference is in kilometres; a negative value turns the filter off and rings at once.
    /// Otherwise the location lookup runs in a fire-and-forget task, so StartActiveAlarm does not
    /// wait for it while holding the lock.
    /// </summary>
    private void TryToActivateRingingWithDistanceCheck(long alertId)
    {
        _analytics.PublishInfo("Try to use distance filter for alarm.");

        int maxDistance = _preferenceStore.GetValue<int>("PrefsAlertMaxDirection", AlarmHelper.DefaultAlarmMaxDirection);

        if (maxDistance < 0)
        {
            _analytics.PublishInfo("Try to use distance filter for alarm - max distance is not set.");
            TryActivateRinging();
            return;
        }

        // Kilometres are converted to metres for the comparison, e.g. 3 gives 3000.
        int maxDistanceInMeters = maxDistance * 1000;
        _ = Task.Run(async () =>
        {
            try
            {
                var currentLocationMetadata = await _locationService.GetCurrentLocationInfoAsync();
                // The preference is read again because it may have changed while the location
                // lookup was running.
                bool enableDistanceCheckForAlertValue = _preferenceStore.GetValue<bool>("PrefsEnableDistanceCheckForAlert", false);

                // An unknown distance, or a filter that has since been turned off, rings anyway so
                // the alert is not silenced by a failed lookup.
                if (currentLocationMetadata == null || currentLocationMetadata.CurrentDistanceNumber == null || !enableDistanceCheckForAlertValue)
                {
                    _analytics.PublishInfo(
                        $"Try to use distance filter for alarm - current distance from base is undefined. " +
                        $"Or PrefsEnableDistanceCheckForAlert is disabled {enableDistanceCheckForAlertValue}");
                    TryActivateRingingIfAlertIsActive(alertId);
                }
                else if (enableDistanceCheckForAlertValue && currentLocationMetadata.CurrentDistanceNumber < maxDistanceInMeters)
                {
                    _analytics.PublishInfo($"Try to use distance filter for alarm - device is in the alert area - Start ringing! Current distance: {currentLocationMetadata.CurrentDistanceNumber} Max distance: {maxDistance} km");
                    TryActivateRingingIfAlertIsActive(alertId);
                }
                else
                {
                    _analytics.PublishInfo($"Try to use distance filter for alarm - device is not in the alert area - Do not use ringing! Current distance: {currentLocationMetadata.CurrentDistanceNumber} Max distance: {maxDistance} km");
                }
            }
            catch (Exception e)
            {
                _analytics.TrackException(e, "Load current distance for alert check failed.");
                // A failed lookup also rings, so the alert is never silenced by an error.
                TryActivateRingingIfAlertIsActive(alertId);
            }
        });
    }

    /// <summary>
    /// Runs on a thread-pool thread after the location lookup, so it takes the lock and rings only
    /// if the alert is still the active one and not stopped or replaced meanwhile.
    /// </summary>
    private void TryActivateRingingIfAlertIsActive(long alertId)
    {
        lock (_activeAlarmLock)
        {
            if (_activeAlertId != alertId)
            {
                _analytics.PublishInfo(
                    "alarm.ringing.skipped",
                    new { alertId, activeAlertId = _activeAlertId == 0 ? (long?)null : _activeAlertId, reason = "alert-no-longer-active" });
                return;
            }

            TryActivateRinging();
        }
    }
}
