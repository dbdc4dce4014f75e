/*
 * Schedules a one-shot wake-up that broadcasts to AlarmBroadcastReceiver after an interval on the
 * elapsed-realtime clock, which changes to the wall clock do not affect. If the pending intent or
 * alarm service cannot be obtained, or scheduling throws, the optional analytics sink is told and
 * no alarm is set.
 */
using System.Runtime.Versioning;
using Android.App;
using Android.Content;
using Android.OS;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;

namespace FirebrigadeSMS.Helpers;

[SupportedOSPlatform("android28.0")]
public static class WakeUpSchedulerHelper
{
    public static void ScheduleNextWakeUp(Context context, IAnalytics? analytics = null, int? customIntervalInMinutes = null)
    {
        // Minutes become milliseconds, e.g. 15 minutes gives 15 * 60 * 1000 = 900000.
        long intervalMs = (customIntervalInMinutes ?? AlarmHelper.DefaultAppWakeUpTimeInMinutes) * 60 * 1000;
        long nextWakeTime = SystemClock.ElapsedRealtime() + intervalMs;

        var intent = new Intent(context, typeof(AlarmBroadcastReceiver));
        intent.SetAction(AlarmHelper.AppWakeUpIntent);
        PendingIntentFlags flags = (int)Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid12
            ? PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent
            : PendingIntentFlags.UpdateCurrent;

        // A fixed request code of 0 with UpdateCurrent reuses one pending intent, so each call
        // replaces the earlier alarm instead of adding another.
        PendingIntent? pendingIntent = PendingIntent.GetBroadcast(context, 0, intent, flags);
        if (pendingIntent == null)
        {
            analytics?.PublishUnexpectedNull(() => pendingIntent);
            return;
        }

        AlarmManager? alarmManager = (AlarmManager?)context.GetSystemService(Context.AlarmService);
        if (alarmManager == null)
        {
            analytics?.PublishUnexpectedNull(() => alarmManager);
            return;
        }

        try
        {
            if ((int)Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid6)
            {
                // On Android 6 and later, SetAndAllowWhileIdle lets the alarm still fire while the
                // device is in Doze.
                alarmManager.SetAndAllowWhileIdle(AlarmType.ElapsedRealtimeWakeup, nextWakeTime, pendingIntent);
            }
            else
            {
                alarmManager.Set(AlarmType.ElapsedRealtimeWakeup, nextWakeTime, pendingIntent);
            }
        }
        catch (Exception e)
        {
            analytics?.TrackException(e, $"{nameof(WakeUpSchedulerHelper)}.{nameof(ScheduleNextWakeUp)} failed.");
        }
    }
}
