/*
 * Declares opening an alert activity, plainly or with retry, and starting an alarm by id. Stopping
 * takes a reason, and a Try variant with an expected id returns bool.
 */
using Android.Content;

namespace FirebrigadeSMS.Interfaces;

public interface IActiveAlarmService
{
    Task TryToOpenAlertActivityAsync(Context ctx, string alarmIniciator, string phoneNumber, string alertMessage);
    Task TryToOpenAlertActivityWithRetryAsync(Context ctx, string alarmIniciator, string phoneNumber, string alertMessage);
    bool StartActiveAlarm(long alarmId);
    void StopActiveAlarm(string stopReason);
    bool TryStopActiveAlarm(long expectedAlertId, string stopReason);
}
