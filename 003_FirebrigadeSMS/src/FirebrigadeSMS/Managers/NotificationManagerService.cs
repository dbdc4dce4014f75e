/*
 * Builds and posts the app's notifications: a persistent status notification whose icon and text
 * follow stored preferences, an update notice, a silent distance-check reminder, and a
 * high-priority alert that can open AlertActivity full screen. The constructor creates the three
 * channels, so every builder afterwards can name one. Alert posting is serialized by a lock and
 * ordered by alert id. The highest id seen and the active id decide whether a show request is
 * dropped, reposted or skipped. Each kind of notification is posted under a fixed id from
 * NotificationConstants, so posting again replaces the earlier one instead of stacking.
 */
#nullable enable
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Service.Notification;
using AndroidX.Core.App;
using FirebrigadeSMS.App.Android;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Contracts.Attributes;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;
using AudioAttributes = Android.Media.AudioAttributes;

namespace FirebrigadeSMS.Managers;

[SupportedOSPlatform("android28.0")]
[AutoInjectable<INotificationManager>(Lifetime = ServiceLifetime.Singleton)]
public class NotificationManagerService : INotificationManager
{
    /// <summary>
    /// These ids are passed to the builders below and must match the channels created in
    /// CreateNotificationChannels.
    /// </summary>
    private const string AlertChannelId = "hasiciSMSnotifChanel";
    private const string SilentChannelId = "hasiciSmsSilentNotifChanel";
    private const string MainAppChannelId = "Firebrigade-01";
    private readonly Context _context;
    private readonly IAnalytics _analytics;
    private readonly IPreferenceStore _preferences;
    private readonly object _alertNotificationLock = new();
    /// <summary>
    /// This is the highest alert id seen by either show or stop; at -1, any non-negative id counts
    /// as newer.
    /// </summary>
    private long _highestAlertNotificationId = -1;
    /// <summary>
    /// This is the id of the alert that may still be reposted; -1 means none, which is the state
    /// after a stop.
    /// </summary>
    private long _activeAlertNotificationId = -1;

    public NotificationManagerService(Context context, IAnalytics analytics, IPreferenceStore preferences)
    {
        _context = Guard.GetRequiredValueOfType(context, nameof(context));
        _analytics = Guard.GetRequiredValueOfType(analytics, nameof(analytics));
        _preferences = Guard.GetRequiredValueOfType(preferences, nameof(preferences));
        // The channels are created before any notification is built, because the builders refer to
        // them by id.
        CreateNotificationChannels();
    }

    private void CreateNotificationChannels()
    {
        if ((int)Build.VERSION.SdkInt >= 26)
        {
            var manager = _context.GetSystemService(Context.NotificationService) as NotificationManager;
            if (manager is null)
            {
                // Without the system manager no channels are created; the failure is reported and
                // the constructor still completes.
                _analytics.PublishUnexpectedNull(() => manager);
                return;
            }

            // Create the main notification channel with sound enabled
            var alertChannel = new NotificationChannel(AlertChannelId,
                ResourceHelper.GetString(_context, Resource.String.channel_alert_title),
                NotificationImportance.High)
            {
                Description = ResourceHelper.GetString(_context, Resource.String.channel_alert_title),
                LockscreenVisibility = NotificationVisibility.Public
            };
            // Sound is left at the channel default, so a high-importance channel both rings and
            // vibrates.
            alertChannel.EnableVibration(true);
            manager.CreateNotificationChannel(alertChannel);

            // Create a low importance silent channel (no sound/vibration)
            var silentChannel = new NotificationChannel(SilentChannelId,
                ResourceHelper.GetString(_context, Resource.String.channel_silent_title),
                NotificationImportance.Low)
            {
                Description = ResourceHelper.GetString(_context, Resource.String.channel_silent_description)
            };
            // A null sound and null attributes remove the channel sound.
            silentChannel.SetSound(null, null);
            silentChannel.EnableVibration(false);
            manager.CreateNotificationChannel(silentChannel);

            // Notification channel for notification in a notification area
            // Permanent notification = required for Android 12+
            var mainAppChannel = new NotificationChannel(MainAppChannelId,
                ResourceHelper.GetString(_context, Resource.String.channel_status_title),
                NotificationImportance.Default)
            {
                Description = ResourceHelper.GetString(_context, Resource.String.channel_status_description)
            };
            mainAppChannel.SetSound(null, null);
            mainAppChannel.EnableVibration(false);
            // A single zero-length vibration pattern, together with vibration disabled, keeps the
            // status channel fully silent.
            mainAppChannel.SetVibrationPattern([0]);
            manager.CreateNotificationChannel(mainAppChannel);
        }
    }

    public void ShowDistanceCheckNotification()
    {
        try
        {
            // While the alert notification is active, the distance reminder is removed and not
            // posted.
            if (IsNotificationVisible(NotificationConstants.AlertNotificationId))
            {
                //Ak sa na screene zobrazuje fullscreen alert tak zrušme upozornovanie na neaktivnu polohu v notifikacnej oblasti
                CloseAppNotification(NotificationConstants.DistanceCheckNotificationId);
                return;
            }
            // If the reminder is already showing, the method returns without posting it again.
            if (IsNotificationVisible(NotificationConstants.DistanceCheckNotificationId))
                return;

            var manager = NotificationManagerCompat.From(_context);
            var intent = new Intent(_context, typeof(DistanceCheckActivity));
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
            // Immutable is set here without the SDK 31 check used elsewhere; UpdateCurrent
            // refreshes an existing matching PendingIntent instead of creating a second one.
            var pendingIntent = PendingIntent.GetActivity(_context, 0, intent,
                PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            // When the primary string lookup returns null, the fallback resource is used.
            var title = ResourceHelper.GetString(_context, Resource.String.passive_location_active_location_alarm_title)??
                        ResourceHelper.GetString(_context, Resource.String.passive_location_active_location_alarm_title_fallback);
            var message = ResourceHelper.GetString(_context, Resource.String.passive_location_active_location_alarm_message)??
                          ResourceHelper.GetString(_context, Resource.String.passive_location_active_location_alarm_message_fallback);
            // The silent channel together with low priority means the reminder appears without
            // sound or vibration.
            var builder = new NotificationCompat.Builder(_context, SilentChannelId)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
                .SetSmallIcon(Resource.Drawable.ic_notification_small)
                .SetPriority(NotificationCompat.PriorityLow)
                .SetVisibility(NotificationCompat.VisibilityPublic)
                .SetCategory(NotificationCompat.CategoryAlarm)
                .SetOnlyAlertOnce(true)
                .SetAutoCancel(false)
                .SetContentIntent(pendingIntent)
                .SetDefaults(0);

            manager.Notify(NotificationConstants.DistanceCheckNotificationId, builder.Build());
        }
        catch (Exception ex)
        {
            _analytics.TrackException(ex);
            // The exception is logged and then rethrown, so the caller still sees the failure.
            throw;
        }
    }

    public void ShowAppNotification()
    {
        var notificationManager = NotificationManagerCompat.From(_context);
        if (notificationManager is null)
        {
            _analytics.PublishUnexpectedNull(() => notificationManager);
            return;
        }
        notificationManager.Notify(NotificationConstants.MainAppNotificationId, GetAppNotification());
    }

    /// <summary>
    /// Posting again under the same id replaces the ongoing status notification with text and icon
    /// built from the current preferences.
    /// </summary>
    public void RefreshAppNotification()
    {
        ShowAppNotification();
    }

    public void ShowAppAvailableUpdateNotification()
    {
        var notificationManager = NotificationManagerCompat.From(_context);
        if (notificationManager is null)
        {
            _analytics.PublishUnexpectedNull(() => notificationManager);
            return;
        }
        notificationManager.Notify(NotificationConstants.AvailableUpdateNotificationId, GetAppAvailableUpdateNotification());
    }
    
    /// <summary>
    /// This cancels by id only; cancelling an id that is not showing has no effect.
    /// </summary>
    public void CloseAppNotification(int notificationId)
    {

        try
        {
            var notificationManager = NotificationManagerCompat.From(_context);
            if(notificationManager is null)
            {
                _analytics.PublishUnexpectedNull(()=>notificationManager);
                return;
            }
            notificationManager.Cancel(notificationId);
        }
        catch (Exception ex)
        {
            _analytics.TrackException(ex);
            throw;
        }
    }

    public bool IsNotificationVisible(int notificationId)
    {
        if ((int)Build.VERSION.SdkInt >= 23)
        {
            // GetActiveNotifications lists only notifications this app posted that are still
            // shown, and they are matched by id alone.
            var notificationManager = _context.GetSystemService(Context.NotificationService) as NotificationManager;
            var activeNotifications = notificationManager?.GetActiveNotifications();
            // Comparing with true turns a missing manager or list into false.
            return activeNotifications?.Any(n => n.Id == notificationId) == true;
        }

        return false; //ak sa nastaví false - vždy sa bude zobrazovať alarm aj keď už je aktivny
    }

    /// <summary>
    /// The foreground notification uses the same builder as the status notification, so both show
    /// the same content.
    /// </summary>
    public Notification GetAppForegroundNotification()
    {
        return GetAppNotification();
    }

    public void ShowPeriodicAlertNotification(long alertId, string phoneNumber, string message)
    {
        lock (_alertNotificationLock)
        {
            // A request is dropped when its id is older than the highest, or equal to the highest
            // but no longer active. For example, with highest 5 and active 5, show(4) is dropped
            // and show(5) continues. After stop(5), active is -1, so show(5) is dropped.
            if (alertId < _highestAlertNotificationId || 
                alertId == _highestAlertNotificationId && _activeAlertNotificationId != alertId)
            {
                return;
            }

            // A newer id takes over both fields, so show(6) after stop(5) is shown again.
            var isNewHighest = alertId > _highestAlertNotificationId;
            if (isNewHighest)
            {
                _highestAlertNotificationId = alertId;
                _activeAlertNotificationId = alertId;
            }

            // For the active id, a repost happens only once the alert is gone from the shade; a
            // new highest id always posts, replacing any alert under the shared id.
            if (IsNotificationVisible(NotificationConstants.AlertNotificationId) && !isNewHighest)
            {
                return;
            }

            _analytics.PublishInfo("alarm.notification.started", new { alertId });
            ShowAlertNotification(alertId, phoneNumber, message);
        }
    }

    public void StopPeriodicAlertNotification(long alertId)
    {
        lock (_alertNotificationLock)
        {
            // A late stop for an older id cannot cancel a newer alert.
            if (alertId < _highestAlertNotificationId)
            {
                return;
            }

            // A stop for an id above any seen so far still raises the highest. For example, with
            // highest 3, stop(7) makes later show(7) calls drop, while show(8) is still shown.
            _highestAlertNotificationId = alertId;
            _activeAlertNotificationId = -1;

            var notificationManager = NotificationManagerCompat.From(_context);
            if (notificationManager is null)
            {
                // This path returns without reporting anything.
                return;
            }

            notificationManager.Cancel(NotificationConstants.AlertNotificationId);
        }
    }

    private void ShowAlertNotification(long alertId, string phoneNumber, string message)
    {
        try
        {
            // On Android 13 and later, posting needs the runtime POST_NOTIFICATIONS permission;
            // without it only a warning is logged and nothing is posted.
            if (OperatingSystem.IsAndroidVersionAtLeast(33) &&
                !PermissionHelper.HasPermission(_context, global::Android.Manifest.Permission.PostNotifications))
            {
                _analytics.PublishWarning("Alert notification cannot be shown because POST_NOTIFICATIONS is not granted.");
                return;
            }

            var notificationManager = NotificationManagerCompat.From(_context);
            if (notificationManager is null)
            {
                _analytics.PublishUnexpectedNull(() => notificationManager);
                return;
            }

            // The two intents differ only in their isNotificationStart extra. Extras do not count
            // when Android matches PendingIntents, so request codes 0 and 1 keep the two apart.
            // Without that, UpdateCurrent would overwrite one with the other.
            var fullScreenIntent = CreateAlertIntent(alertId, phoneNumber, message, false);
            var contentIntent = CreateAlertIntent(alertId, phoneNumber, message, true);
            // From Android 12, every PendingIntent must state its mutability, so Immutable is
            // added only from SDK 31.
            var flags = (int)Build.VERSION.SdkInt >= 31
                ? PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable
                : PendingIntentFlags.UpdateCurrent;
            // The alert title reuses the alert channel's title string.
            var title = ResourceHelper.GetString(_context, Resource.String.channel_alert_title)!;
            var pendingIntent = PendingIntent.GetActivity(_context, 0, contentIntent, flags);
            var fullScreenPendingIntent = PendingIntent.GetActivity(_context, 1, fullScreenIntent, flags);

            var builder = new NotificationCompat.Builder(_context, AlertChannelId)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(Resource.Drawable.ic_notification_small)
                .SetPriority(NotificationCompat.PriorityMax)
                .SetVisibility(NotificationCompat.VisibilityPublic)
                .SetCategory(NotificationCompat.CategoryAlarm)
                .SetOnlyAlertOnce(true)
                .SetAutoCancel(false)
                .SetOngoing(true)
                .SetContentIntent(pendingIntent);

            // Without full-screen access the alert still posts, as a heads-up notification driven
            // by max priority and the high-importance channel.
            if (PermissionHelper.HasFullScreenIntentPermission(_context))
            {
                builder.SetFullScreenIntent(fullScreenPendingIntent, true);
            }
            else
            {
                _analytics.PublishWarning("Full-screen intent access is disabled; showing a heads-up alert notification.");
            }

            // DefaultAll turns on sound, vibration and lights; SetOnlyAlertOnce keeps an update to
            // a still-visible alert from sounding again.
            builder.SetDefaults(NotificationCompat.DefaultAll);

            // The shared fixed id means at most one alert notification is shown at a time.
            notificationManager.Notify(NotificationConstants.AlertNotificationId, builder.Build());
        }
        catch (Exception ex)
        {
            _analytics.TrackException(ex);
            throw;
        }
    }

    private Intent CreateAlertIntent(long alertId, string phoneNumber, string message, bool isNotificationTap)
    {
        var intent = new Intent(_context, typeof(AlertActivity));
        intent.PutExtra("AlertRecordId", alertId);
        intent.PutExtra("phone", phoneNumber);
        intent.PutExtra("message", message);
        // The flag is stored as the string "True" or "False" from bool.ToString, not as a boolean
        // extra.
        intent.PutExtra("isNotificationStart", isNotificationTap.ToString());
        // AddFlags keeps any flags already on the intent, whereas the other builders replace them
        // with SetFlags.
        intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
        return intent;
    }

    private Notification GetAppNotification()
    {
        //Create an intent/link to the app when a notification is clicked on
        var intent = new Intent(_context, typeof(MainActivity));
        // SingleTop with ClearTop brings an existing MainActivity forward instead of stacking a
        // new one.
        intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
        
        var flags = (int)Build.VERSION.SdkInt >= 31
            ? PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable
            : PendingIntentFlags.UpdateCurrent;
        
        // This intent has the same component, flags and request code as the one in
        // GetAppAvailableUpdateNotification, so Android treats both as one PendingIntent.
        var pendingIntent = PendingIntent.GetActivity(_context, 0, intent, flags);

         // The tuple supplies both the small icon and the body text, chosen from the current
         // preferences.
         var statusMessage = GetCurrentAppIcon();
        
         var builder = new NotificationCompat.Builder(_context, MainAppChannelId)
             .SetSmallIcon(statusMessage.icon)
            .SetContentTitle(ResourceHelper.GetString(_context, Resource.String.notification_main_app_title))
            .SetContentText(statusMessage.message)
            .SetPriority(NotificationCompat.PriorityDefault)
            .SetStyle(new NotificationCompat.BigTextStyle().BigText(statusMessage.message))
            .SetOnlyAlertOnce(true)
            .SetAutoCancel(false)
            .SetOngoing(true) // Make the notification persistent
            .SetContentIntent(pendingIntent)
            .SetDefaults(0) // remove noisy notification alerts - notification is constantly updated
            .SetVibrate([0])
            .SetSound(null)
            .SetCategory(NotificationCompat.CategoryService)
            .SetVisibility(NotificationCompat.VisibilitySecret)
            .SetGroup("main_app_foreground_group");

        return builder.Build();
    }

    private Notification GetAppAvailableUpdateNotification()
    {
        //Create an intent/link to the app when a notification is clicked on
        var intent = new Intent(_context, typeof(MainActivity));
        intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
        
        var flags = (int)Build.VERSION.SdkInt >= 31
            ? PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable
            : PendingIntentFlags.UpdateCurrent;
        
        var pendingIntent = PendingIntent.GetActivity(_context, 0, intent, flags);
        
        // Ongoing stops a swipe-away, while AutoCancel removes the notice when it is tapped.
        var builder = new NotificationCompat.Builder(_context, MainAppChannelId)
            .SetSmallIcon(Resource.Drawable.ic_notification_small)
            .SetContentTitle(ResourceHelper.GetString(_context, Resource.String.available_version_notification_selector_text_top)!)
            .SetContentText(ResourceHelper.GetString(_context, Resource.String.available_version_notification_message)!)
            .SetPriority(NotificationCompat.PriorityDefault)
            .SetOnlyAlertOnce(false)
            .SetAutoCancel(true)
            .SetOngoing(true)
            .SetContentIntent(pendingIntent);
        
        return builder.Build();
    }

    private (int icon, string message) GetCurrentAppIcon()
    {
        // Missing permissions, silent mode and custom alarm default to false; sound and vibration
        // default to true.
        var isPermMissing = _preferences.GetValue("app_missing_some_perm", false);
        var isOnlyOptionalPermissionsMissing = _preferences.GetValue("PrefsAppHasOnlyOptionalPermissionsMissing", false);
        var isSilentMode = _preferences.GetValue("silent_mode", false);
        var isSoundAvailable = _preferences.GetValue("sounds", true);
        var isVibrationAvailable = _preferences.GetValue("vibrations", true);
        var isCustomizeAlertSetting = _preferences.GetValue("customAlarmMode", false);
        
        // The base running text is always included; only the states for missing permissions,
        // silent mode and custom alert add a second paragraph.
        var fgString = ResourceHelper.GetString(_context, Resource.String.status_this_app_is_running)!;
        //stavy waiting/problem
        if (isPermMissing)
        {
            // When only optional permissions are missing, the problem icon is used; when any
            // required permission is missing, the waiting icon is used with the stronger error
            // text.
            if (isOnlyOptionalPermissionsMissing)
            {
                fgString += "\n\n" + ResourceHelper.GetString(_context, Resource.String.status_device_missing_optional_perm_error);
                return ( Resource.Drawable.pager_ic_waiting_problem_32dp, fgString );
            }
            fgString+= "\n\n" + ResourceHelper.GetString(_context, Resource.String.status_device_missing_some_perm_error);
            return ( Resource.Drawable.pager_ic_waiting_32dp, fgString );
        }

        //silent mode
        if (isSilentMode)
        {
            // Silent mode is checked before the sound and vibration settings, so those settings no
            // longer change the icon.
            fgString+= "\n\n" + ResourceHelper.GetString(_context, Resource.String.status_silent_mode_is_activated);
            return ( Resource.Drawable.pager_ic_waiting_silent_32dp, fgString );
        }

        //waiting for alert message
        if (isSoundAvailable)
        {
            // The custom alert setting matters only while sound is on; with sound off the icon
            // shows only whether vibration is on.
            if (isCustomizeAlertSetting)
            {
                fgString+= "\n\n" + ResourceHelper.GetString(_context, Resource.String.status_custom_alert_is_activated);
                return isVibrationAvailable
                    ? ( Resource.Drawable.pager_ic_waiting_notification_vibration_32dp, fgString)
                    : ( Resource.Drawable.pager_ic_waiting_notification_32dp, fgString);
            }
            
            // When no preference is set, the result is the vibration icon with only the base
            // running text.
            return isVibrationAvailable
                ? ( Resource.Drawable.pager_ic_waiting_vibration_32dp, fgString)
                : ( Resource.Drawable.pager_ic_waiting_normal_32dp, fgString);
        }
        
        //waiting for alert message
        return isVibrationAvailable
            ? ( Resource.Drawable.pager_ic_waiting_vibration_silent_32dp, fgString)
            : ( Resource.Drawable.pager_ic_waiting_silent_32dp, fgString);
        
    }
}
