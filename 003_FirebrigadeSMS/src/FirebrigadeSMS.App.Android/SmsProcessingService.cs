/*
 * Runs as a short foreground service that takes a sender number and message text from its start
 * intent and processes them off the main thread. It waits for app initialization, checks whether
 * the message is an alert, drops duplicates, and retries opening the alert activity. Overlapping
 * starts are counted under a lock, together with the newest start ID. The service removes its
 * foreground notification and stops itself only after the last running operation has finished. The
 * notification it shows while working is built on a low-importance channel with no sound and no
 * vibration.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android;

/// <summary>
/// Performs SMS alert processing independently of the manifest-registered receiver.
/// </summary>
[Service(Enabled = true, Exported = false, ForegroundServiceType = ForegroundService.TypeShortService)]
[SupportedOSPlatform("android28.0")]
public class SmsProcessingService : Service
{
    /// <summary>
    /// These extra keys are the contract with SmsReceiver, which fills them before it starts this
    /// service.
    /// </summary>
    public const string PhoneNumberExtra = "phoneNumber";
    public const string MessageExtra = "message";
    private const string ProcessingChannelId = "hasici-sms-processing";

    /// <summary>
    /// The lock guards both counters below, because several ProcessSmsAsync runs can finish on
    /// thread-pool threads at the same time.
    /// </summary>
    private readonly object _operationLock = new();
    /// <summary>
    /// Counts ProcessSmsAsync runs that have started but not yet reached their finally block.
    /// </summary>
    private int _activeOperations;
    /// <summary>
    /// Holds the start ID of the newest OnStartCommand call, which is the ID that StopSelfResult
    /// checks when the last operation ends.
    /// </summary>
    private int _latestStartId;

    /// <summary>
    /// Returning null means clients cannot bind to this service; it is used only through start
    /// commands.
    /// </summary>
    public override IBinder? OnBind(Intent? intent) => null;

    public override StartCommandResult OnStartCommand(Intent? intent, StartCommandFlags flags, int startId)
    {
        // Android requires a service started with StartForegroundService to call StartForeground
        // promptly, so it happens first on every start, before any work.
        StartForeground(
            NotificationConstants.SmsProcessingNotificationId,
            BuildProcessingNotification());

        // Missing extras turn into empty strings rather than null.
        var phoneNumber = intent?.GetStringExtra(PhoneNumberExtra) ?? string.Empty;
        var message = intent?.GetStringExtra(MessageExtra) ?? string.Empty;

        // The counter goes up before the task is launched, so a run that finishes quickly can
        // never see zero while this new one is pending.
        lock (_operationLock)
        {
            _latestStartId = startId;
            _activeOperations++;
        }

        // The task is deliberately not awaited; its finally block, not this method, decides when
        // the service stops.
        _ = ProcessSmsAsync(phoneNumber, message);
        // NotSticky tells Android not to recreate the service with a null intent if its process is
        // killed.
        return StartCommandResult.NotSticky;
    }

    private async Task ProcessSmsAsync(string phoneNumber, string message)
    {
        IAnalytics? analytics = null;

        try
        {
            // The service can start before the app's setup has finished, so services are resolved
            // only after InitializationTask completes.
            await App.InitializationTask.ConfigureAwait(false);

            // A missing container throws here, and the catch below logs the exception.
            var serviceProvider = App.ContainerScope?.ServiceProvider
                ?? throw new InvalidOperationException("Application services are unavailable.");
            analytics = serviceProvider.GetRequiredService<IAnalytics>();
            var phoneNumberStore = serviceProvider.GetRequiredService<IPhoneNumbersStore>();
            var preferenceStore = serviceProvider.GetRequiredService<IPreferenceStore>();
            var deduplicationHelper = serviceProvider.GetRequiredService<IAlertDeduplicationHelper>();
            var activeAlarmService = serviceProvider.GetRequiredService<IActiveAlarmService>();

            var validPhoneNumbers = phoneNumberStore.Get();
            if (!AlarmHelper.IsAlertNumber(preferenceStore, validPhoneNumbers, phoneNumber, message))
                return;

            // The receiver's name is used as the source tag for deduplication and analytics, so
            // these alerts are reported as coming from SmsReceiver.
            if (!deduplicationHelper.ShouldTriggerAlert(phoneNumber, message, nameof(SmsReceiver)))
            {
                analytics.PublishInfo($"{nameof(SmsReceiver)} - new alert detected but skipped.");
                return;
            }

            analytics.PublishInfo($"{nameof(SmsReceiver)} - new alert detected.");

            // Keep the retry loop inside the foreground service. The alert window can become foreground
            // after the broadcast has returned, so the receiver must not own this wait.
            await activeAlarmService.TryToOpenAlertActivityWithRetryAsync(
                    this,
                    nameof(SmsReceiver),
                    phoneNumber,
                    message)
                .ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // If the failure happens before analytics is resolved, analytics is still null and
            // only the Android log records the error.
            Log.Error(nameof(SmsProcessingService), $"SMS processing failed: {ex}");
            analytics?.TrackException(ex, "SmsProcessingService failed.");
        }
        finally
        {
            // For example, with starts 1 and 2 in flight the counter is 2. Finishing the first run
            // leaves 1, so nothing happens. Finishing the second leaves 0, and StopSelfResult(2)
            // succeeds because 2 is the newest ID, which removes the notification. If
            // StopSelfResult returns false, the notification is left in place.
            lock (_operationLock)
            {
                _activeOperations--;
                if (_activeOperations == 0 && StopSelfResult(_latestStartId))
                    StopForeground(StopForegroundFlags.Remove);
            }
        }
    }

    private Notification BuildProcessingNotification()
    {
        // Notification channels exist only from API 26 onward.
        if (OperatingSystem.IsAndroidVersionAtLeast(26))
        {
            var manager = (NotificationManager?)GetSystemService(NotificationService);
            // The channel is created only if it is not already registered, so repeated starts
            // reuse the same one.
            if (manager?.GetNotificationChannel(ProcessingChannelId) is null)
            {
                var channel = new NotificationChannel(
                    ProcessingChannelId,
                    ResourceHelper.GetString(this, Resource.String.notification_channel_sms_processing_title),
                    NotificationImportance.Low);
                channel.SetSound(null, null);
                channel.EnableVibration(false);
                manager?.CreateNotificationChannel(channel);
            }
        }

        // The builder's setters are non-null-asserted, and a null from Build is turned into an
        // exception.
        return new NotificationCompat.Builder(this, ProcessingChannelId)
            .SetSmallIcon(Resource.Mipmap.firebrigade_root)!
            .SetContentTitle(ResourceHelper.GetString(this, Resource.String.notification_channel_sms_processing_title))!
            .SetContentText(ResourceHelper.GetString(this, Resource.String.notification_channel_sms_processing_message))!
            .SetPriority(NotificationCompat.PriorityLow)!
            .SetOngoing(true)!
            .SetSilent(true)!
            .SetCategory(NotificationCompat.CategoryService)!
            .Build() ?? throw new InvalidOperationException("Unable to create the SMS processing notification.");
    }
}
