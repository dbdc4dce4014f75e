/*
 * Starts the foreground notification service when the device finishes booting or when the wake-up
 * action named by AlarmHelper.AppWakeUpIntent arrives. On a wake-up it also asks
 * WakeUpSchedulerHelper for the next wake-up, so each wake-up can lead to the next one. Analytics
 * comes from the app's container scope when that scope exists.
 */
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.Content;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.Helpers;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Runtime.Versioning;

namespace FirebrigadeSMS;

[SupportedOSPlatform("android28.0")]
[BroadcastReceiver(Enabled = true, Exported = true)]
[IntentFilter(new[] { "android.intent.action.BOOT_COMPLETED", "firebrigade.ALARM_WAKEUP" })]
public class AlarmBroadcastReceiver : BroadcastReceiver
{
    public override void OnReceive(Context context, Intent intent)
    {
        if (context == null || intent == null)
        {
            return;
        }

        // ContainerScope or its ServiceProvider may be null here, so analytics can be null and
        // boot logging is then skipped.
        var analytics = App.Android.App.ContainerScope?.ServiceProvider?.GetService<IAnalytics>();

        if ("android.intent.action.BOOT_COMPLETED".Equals(intent.Action))
        {
            analytics?.PublishInfo("AlarmBroadcastReceiver - boot completed, starting foreground service.");
            StartForegroundServiceSafe(context);
            return;
        }

        if (AlarmHelper.AppWakeUpIntent.Equals(intent.Action))
        {
            StartForegroundServiceSafe(context);
            // Scheduling needs analytics, so when the container is unavailable no next wake-up is
            // scheduled from this broadcast.
            if (analytics != null)
            {
                WakeUpSchedulerHelper.ScheduleNextWakeUp(context, analytics);
            }
        }
    }

    private static void StartForegroundServiceSafe(Context context)
    {
        var serviceIntent = new Intent(context, typeof(App.Android.ForegroundNotificationService));
        // From Android 8.0 (API 26), a service started from the background must go through
        // StartForegroundService.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
        {
            ContextCompat.StartForegroundService(context, serviceIntent);
        }
        else
        {
            context.StartService(serviceIntent);
        }
    }
}
