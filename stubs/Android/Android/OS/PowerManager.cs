// Stands in for Android.OS.PowerManager: the screen state and wake locks (a wake lock that causes wake-up turns the screen on).
namespace Android.OS
{
    public partial class PowerManager : Java.Lang.Object
    {
        public bool IsInteractive => AndroidStandIn.Phone.ScreenOn;
        public WakeLock? NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new(levelAndFlags, tag);

        public sealed partial class WakeLock : Java.Lang.Object
        {
            readonly WakeLockFlags _flags;
            readonly Handler _handler = new(Looper.MainLooper!);
            internal WakeLock(WakeLockFlags flags, string tag) { _flags = flags; Tag = tag; }
            public string Tag { get; }
            public bool IsHeld { get; private set; }

            // Held until released or until the timeout passes on the main clock.
            public void Acquire(long timeout)
            {
                IsHeld = true;
                if (_flags.HasFlag(WakeLockFlags.AcquireCausesWakeup) && !AndroidStandIn.Phone.ScreenOn)
                {
                    AndroidStandIn.Phone.ScreenOn = true;
                    AndroidStandIn.Phone.Print("device", "screen on");
                }
                _handler.RemoveCallbacksAndMessages(null);
                _handler.PostDelayed(Release, timeout);
            }

            public void Release()
            {
                _handler.RemoveCallbacksAndMessages(null);
                IsHeld = false;
            }
        }
    }

    [System.Flags] public enum WakeLockFlags { ScreenBright = 0x0000000a, AcquireCausesWakeup = 0x10000000 }
}
