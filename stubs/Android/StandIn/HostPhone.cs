// Stands in for the phone's main thread (its SynchronizationContext posts to the main looper, as on Android) and the dialer's incoming-call window seen by accessibility services.
using Android.AccessibilityServices;
using Android.OS;
using Android.Views.Accessibility;

namespace AndroidStandIn
{
    public static partial class Phone
    {
        public const string DialerPackage = "com.android.incallui";

        // The calling thread becomes the main thread: awaits on it continue through the main looper.
        public static void UseMainThread()
        {
            Looper.MainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object? state) => Phone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object? state)
            {
                if (Looper.IsMainThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Phone.Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
            /// <summary>
            /// CreateCopy hands back this same context, where the base SynchronizationContext
            /// returns a new instance.
            /// </summary>
            public override SynchronizationContext CreateCopy() => this;
        }

        // An incoming call: the dialer posts its call notification and its window shows the caller's number; the enabled
        // accessibility services get the window's event. `notification-removed <dialer>` ends the call.
        public static void IncomingCall(string number)
        {
            PostNotification(DialerPackage, "Příchozí hovor", number);
            var window = AccessibilityNodeInfo.Obtain();
            window.AddChild(new AccessibilityNodeInfo { Text = "Příchozí hovor" });
            window.AddChild(new AccessibilityNodeInfo { Text = number });
            var e = AccessibilityEvent.Obtain(EventTypes.WindowStateChanged);
            e.PackageName = DialerPackage;
            e.Source = window;
            var enabled = SecureSettings.GetValueOrDefault("enabled_accessibility_services")?.Split(':') ?? [];
            foreach (var type in Types<AccessibilityService>().Where(t => enabled.Contains($"{PackageName}/{ClassName(t)}")).ToList())
            {
                var bound = Services.ContainsKey(type);
                var service = (AccessibilityService)Running(type);
                if (!bound) service.Connect();
                if (service.Wants(e)) service.OnAccessibilityEvent(e);
            }
        }
    }
}
