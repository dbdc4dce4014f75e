/*
 * Watches notifications posted by two SMS apps and treats each one's title as the sender and its
 * text as the message body. If AlarmHelper says the pair is an alert and the deduplication helper
 * lets it through, the notification is cancelled and the alert activity is opened on a background
 * task. When a notification from a known dialer package is removed, an alarm that is still active
 * is stopped. Both callbacks share services taken from App.ContainerScope the first time each one
 * is needed.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Service.Notification;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android;

[Service(
    Name = "com.lornevex.firebrigadesms.SmsNotificationListener",
    Label = "SMS Notification Listener",
    Permission = "android.permission.BIND_NOTIFICATION_LISTENER_SERVICE",
    Exported = true
)]
[IntentFilter(new[] { "android.service.notification.NotificationListenerService" })]
[SupportedOSPlatform("android28.0")]
public class SmsNotificationListener : NotificationListenerService
{
    // Each service stays null until a relevant notification first needs it, and is then kept for
    // the life of this listener instance.
    private IPhoneNumbersStore? _phoneNumberStore;
    private IPreferenceStore? _preferencesStore;
    private IAnalytics? _analytics;
    private IActiveAlarmService? _activeAlarmService;
    private IAlertDeduplicationHelper? _alertDeduplicationHelper;

    public override void OnNotificationPosted(StatusBarNotification? sbn)
    {
        if (sbn?.Notification == null)
            return;

        var packageName = sbn.PackageName;
        var extras = sbn.Notification.Extras;

        // Notifications from any other package return here without resolving a single service.
        if (packageName == "com.google.android.apps.messaging" || packageName == "com.android.mms")
        {
            var serviceProvider = App.ContainerScope.ServiceProvider;
            _analytics ??= serviceProvider.GetRequiredService<IAnalytics>();
            _phoneNumberStore ??= serviceProvider.GetRequiredService<IPhoneNumbersStore>();
            _preferencesStore ??= serviceProvider.GetRequiredService<IPreferenceStore>();
            _activeAlarmService ??= serviceProvider.GetRequiredService<IActiveAlarmService>();
            _alertDeduplicationHelper ??= serviceProvider.GetRequiredService<IAlertDeduplicationHelper>();
            var validPhoneNumbers = _phoneNumberStore.Get();

            // Missing extras become empty strings, so the check below rejects notifications that
            // have no title or no text.
            var sender = extras?.GetCharSequence(Notification.ExtraTitle)?.ToString() ?? string.Empty;
            var text = extras?.GetCharSequence(Notification.ExtraText)?.ToString() ?? string.Empty;

            if (!string.IsNullOrEmpty(sender) && !string.IsNullOrEmpty(text))
            {
                // The stored phone numbers and the preference store decide whether this sender and
                // text count as an alert.
                var hasValidAlarmWords = AlarmHelper.IsAlertNumber(
                    _preferencesStore,
                    validPhoneNumbers,
                    sender, text);

                if (hasValidAlarmWords)
                {
                    // Check for duplicate alert
                    if (!_alertDeduplicationHelper.ShouldTriggerAlert(sender, text, "SmsNotificationListener"))
                    {
                        _analytics.PublishInfo("SmsNotificationListener - new alert detected but skipped.");
                        return;
                    }

                    // The notification is cancelled only after the duplicate check passes, so an
                    // alert that is skipped stays visible in the shade.
                    CancelNotification(sbn.Key);

                    _analytics.PublishInfo("SmsNotificationListener - new alert detected.");

                    // The context is taken now, on the callback thread, so the background task
                    // below never reads it from the service itself.
                    var validContext = this.ApplicationContext ?? throw new InvalidOperationException("ApplicationContext is null");

                    // The task is started and not awaited, so the callback returns at once while
                    // the retry loop keeps running.
                    Task.Run(async () =>
                    {
                        await _activeAlarmService.TryToOpenAlertActivityWithRetryAsync(validContext, "SmsNotificationListener", sender, text);
                    });
                }
            }
        }
    }

    public override void OnNotificationRemoved(StatusBarNotification? sbn)
    {
        if (sbn?.Notification == null || sbn.PackageName == null)
            return;

        // Contains matches on part of the name, so any package whose name includes one of the
        // known dialer names counts.
        if (AlarmHelper.KnownDialerPackages.Any(pkg => sbn.PackageName.Contains(pkg)))
        {
            var serviceProvider = App.ContainerScope.ServiceProvider;
            _analytics ??= serviceProvider.GetRequiredService<IAnalytics>();
            _preferencesStore ??= serviceProvider.GetRequiredService<IPreferenceStore>();

            _analytics.PublishInfo("Incoming call notification removed.");

            // The active alarm service is resolved only when the preferences report an active
            // alert, so it is not created for calls that arrive while no alarm is running.
            if (AlarmHelper.IsActiveAlertActive(_preferencesStore))
            {
                _activeAlarmService ??= serviceProvider.GetRequiredService<IActiveAlarmService>();
                _activeAlarmService.StopActiveAlarm("Incoming call active - timer detected.");
            }
        }
    }
}
