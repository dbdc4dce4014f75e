// Stands in for Android.App AlarmManager (alarms fire when the main looper's clock reaches them) and KeyguardManager.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public partial class AlarmManager : Java.Lang.Object
    {
        public sealed partial record Alarm(long TriggerAtMillis, PendingIntent Operation, System.Action Fire);
        readonly List<Alarm> _alarms = new();
        readonly Handler _handler = new(Looper.MainLooper!);

        // The scheduled alarms (for the host's `device`).
        public IReadOnlyList<Alarm> Scheduled { get { lock (_alarms) return _alarms.ToList(); } }

        // An alarm for an equal PendingIntent replaces the earlier one, as on a phone.
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Alarm? alarm = null;
            alarm = new Alarm(triggerAtMillis, operation, () =>
            {
                lock (_alarms) _alarms.Remove(alarm!);
                operation.Send();
            });
            lock (_alarms)
            {
                foreach (var old in _alarms.Where(a => a.Operation.Key == operation.Key).ToList())
                {
                    _handler.RemoveCallbacks(old.Fire);
                    _alarms.Remove(old);
                }
                _alarms.Add(alarm);
            }
            _handler.PostDelayed(alarm.Fire, triggerAtMillis - SystemClock.ElapsedRealtime());
        }

        public void SetAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Set(type, triggerAtMillis, operation);
    }

    public enum AlarmType { ElapsedRealtimeWakeup = 2 }

    public partial class KeyguardManager : Java.Lang.Object
    {
        public bool IsKeyguardLocked => AndroidStandIn.Phone.Locked;
        public Intent? CreateConfirmDeviceCredentialIntent(string? title, string? description) => new("android.app.action.CONFIRM_DEVICE_CREDENTIAL");
    }
}
