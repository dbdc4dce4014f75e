/*
 * Android foreground service that shows a persistent notification and asks to be restarted as
 * sticky. On a start command it shows the app's foreground notification from INotificationManager
 * once the container is ready. Before that, it shows a silent placeholder on a fallback channel,
 * waits for App.InitializationTask, resolves services and posts the final notification under
 * NotificationConstants.MainAppNotificationId. ResolveServicesFromDI uses ??=, so both OnCreate
 * and the background task can call it without replacing services already resolved. When destroyed,
 * the service schedules a wake-up through WakeUpSchedulerHelper with the argument 5.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using Firebrigade.Core;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android;

[SupportedOSPlatform("android28.0")]
[Service(Enabled = true, Exported = true, IsolatedProcess = false, ForegroundServiceType = ForegroundService.TypeRemoteMessaging)]
public class ForegroundNotificationService : Service
{
    /// <summary>
    /// Channel created on demand by BuildPlaceholderNotification and used only for the placeholder
    /// notification.
    /// </summary>
    private const string FallbackChannelId = "Firebrigade-01";
    /// <summary>
    /// These fields stay null until the app container exists, which is why analytics is accessed
    /// with ?. throughout.
    /// </summary>
    private IAnalytics analytics;
    private IPreferenceStore preferences;
    private INotificationManager _appNotificationManager;

    public override IBinder OnBind(Intent intent)
    {
        // Returning null makes the service unbindable; it runs only through start commands.
        return null;
    }

    public override void OnCreate()
    {
        try
        {
            base.OnCreate();
            // When OnCreate runs before the container is built, service resolution is left to the
            // background task started in OnStartCommand.
            if (App.ContainerScope == null) return;

            ResolveServicesFromDI();
        }
        catch (Exception ex)
        {
            analytics?.TrackException(ex, "ForegroundNotificationService OnCreate failed.");
        }
    }

    public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
    {
        try
        {
            // Both StartForeground calls use this same id.
            const int ForegroundServiceId = 72;

            if (App.ContainerScope == null || _appNotificationManager == null)
            {
                // StartForeground is called before anything is awaited, because a service started
                // in the foreground must enter the foreground promptly; the placeholder makes that
                // possible before DI is ready.
                StartForeground(ForegroundServiceId, BuildPlaceholderNotification());
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await App.InitializationTask;
                        ResolveServicesFromDI();
                        RefreshToFinalNotification();
                    }
                    catch (Exception ex)
                    {
                        // Written to the Android log rather than analytics, since analytics may
                        // still be unresolved if initialization failed.
                        global::Android.Util.Log.Error("ForegroundSvc", $"Post-init notification refresh failed: {ex}");
                    }
                });
                // Sticky asks the system to recreate the service after it is killed; every path,
                // including the catch, returns it.
                return StartCommandResult.Sticky;
            }

            var notification = _appNotificationManager.GetAppForegroundNotification();
            StartForeground(ForegroundServiceId, notification);
            return StartCommandResult.Sticky;
        }
        catch (Exception ex)
        {
            analytics?.TrackException(ex, "ForegroundNotificationService OnStartCommand failed.");
            return StartCommandResult.Sticky;
        }
    }

    public override void OnDestroy()
    {
        analytics?.PublishInfo("ForegroundNotificationService was destroyed.");
        // A wake-up is scheduled on every destroy, with analytics passed as-is even when it is
        // still null.
        WakeUpSchedulerHelper.ScheduleNextWakeUp(this, analytics, 5);
    }

    private void ResolveServicesFromDI()
    {
        var provider = App.ContainerScope?.ServiceProvider;
        // Returning early leaves the fields null, which OnStartCommand treats as not ready.
        if (provider == null) return;

        analytics ??= provider.GetRequiredService<IAnalytics>();
        preferences ??= provider.GetRequiredService<IPreferenceStore>();
        _appNotificationManager ??= provider.GetRequiredService<INotificationManager>();
    }

    /// <summary>
    /// Replaces the placeholder notification with the final app notification once DI wires up everything!
    /// </summary>
    private void RefreshToFinalNotification()
    {
        try
        {
            // Nothing is posted while the manager is unresolved or returns no notification.
            var final = _appNotificationManager?.GetAppForegroundNotification();
            if (final == null) return;

            var nm = (NotificationManager)GetSystemService(Context.NotificationService);
            // Posting under MainAppNotificationId updates whatever notification is shown under
            // that id.
            nm?.Notify(NotificationConstants.MainAppNotificationId, final);
        }
        catch (Exception ex)
        {
            analytics?.TrackException(ex, "RefreshToFinalNotification failed.");
        }
    }

    /// <summary>
    /// Returns a simple notification. 
    /// </summary>
    private Notification BuildPlaceholderNotification()
    {
        // Notification channels exist only from API 26, and the channel is created only when the
        // lookup finds none, so repeat calls reuse it.
        if ((int)Build.VERSION.SdkInt >= 26)
        {
            var mgr = (NotificationManager)GetSystemService(Context.NotificationService);
            if (mgr != null && mgr.GetNotificationChannel(FallbackChannelId) == null)
            {
                var channel = new NotificationChannel(FallbackChannelId, "Hasiči SMS", NotificationImportance.Default);
                // Sound and vibration are turned off on both the channel and the builder; from API
                // 26 the channel settings apply, and below it the builder's do.
                channel.SetSound(null, null);
                channel.EnableVibration(false);
                mgr.CreateNotificationChannel(channel);
            }
        }

        var builder = new NotificationCompat.Builder(this, FallbackChannelId);
        builder.SetSmallIcon(Resource.Drawable.ic_app_notification);
        builder.SetContentTitle("Hasiči SMS");
        builder.SetContentText("Spouštím...");
        builder.SetPriority(NotificationCompat.PriorityDefault);
        builder.SetOngoing(true);
        builder.SetDefaults(0);
        builder.SetVibrate(new long[] { 0 });
        builder.SetSound(null);
        builder.SetCategory(NotificationCompat.CategoryService);

        // A null result becomes an exception, which the catch in OnStartCommand logs before
        // returning Sticky.
        return builder.Build() ?? throw new InvalidOperationException("Unable to create the foreground service notification.");
    }
}
