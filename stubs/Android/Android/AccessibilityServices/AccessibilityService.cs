// Stands in for Android.AccessibilityServices: a bound service that the phone hands the accessibility events of other apps' windows.
using Android.Content;
using Android.OS;
using Android.Views.Accessibility;

namespace Android.AccessibilityServices
{
    public abstract partial class AccessibilityService : Android.App.Service
    {
        public AccessibilityServiceInfo? ServiceInfo { get; private set; }

        public sealed override IBinder? OnBind(Intent? intent) => null;
        protected virtual void OnServiceConnected() { }
        public abstract void OnAccessibilityEvent(AccessibilityEvent? e);
        public abstract void OnInterrupt();
        public void SetServiceInfo(AccessibilityServiceInfo? info) => ServiceInfo = info;

        // The phone binds the enabled service once, then delivers the events of the packages it asked for.
        public void Connect() => OnServiceConnected();
        public bool Wants(AccessibilityEvent e) => ServiceInfo is not { } info
            || ((info.EventTypes & e.EventType) != 0 && (info.PackageNames is not { Count: > 0 } || info.PackageNames.Contains(e.PackageName ?? "")));
    }

    public partial class AccessibilityServiceInfo : Java.Lang.Object
    {
        public EventTypes EventTypes { get; set; }
        public IList<string>? PackageNames { get; set; }
    }
}
