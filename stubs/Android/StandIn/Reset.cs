// Stands in for a new phone process: Reset() leaves the in-memory state of an earlier boot in this process behind, as a new host process starts without it.
namespace AndroidStandIn
{
    public static partial class Phone
    {
        // The old app's activities and services end their lifecycle (so its own counters agree), unseen; then every queue and list is emptied.
        // When only the app's process ends (keepNotifications), the system's notification shade keeps what the app posted.
        public static void Reset(bool keepNotifications = false)
        {
            var output = Out;
            Out = System.IO.TextWriter.Null;
            try
            {
                foreach (var activity in Enumerable.Reverse(Activities.ToList())) Destroy(activity, false);
                foreach (var type in Services.Keys.ToList()) StopService(type);
            }
            finally { Out = output; }
            Activities.Clear(); Services.Clear();
            (_shown, _pick, _otherNotificationId) = (null, null, 0);
            lock (_dialogs) _dialogs.Clear();
            lock (_services)
            {
                var shade = keepNotifications ? _services.GetValueOrDefault(typeof(Android.App.NotificationManager)) : null;
                _services.Clear();
                if (shade is not null) _services[typeof(Android.App.NotificationManager)] = shade;
            }
            lock (Toasts) Toasts.Clear();
            lock (Transcript) Transcript.Clear();
            lock (Logcat) Logcat.Clear();
            OtherNotifications.Clear(); SentSms.Clear(); Routes.Clear();
            (Location, Sound, OwnNumber, ScreenOn, Locked, BrowserInstalled) = (null, null, null, true, false, true);
            (NetworkConnected, WifiConnected, BatteryLevel, BatteryCharging) = (true, true, 100, false);
            Android.OS.Looper.MainLooper!.Clear();
            Android.Gms.Location.FusedLocationProviderClient.Reset();
            Android.Gms.Maps.SupportMapFragment.Reset();
            Xamarin.Essentials.Vibration.Reset();
        }
    }
}

namespace Android.OS
{
    public partial class Looper
    {
        internal void Clear() { lock (_queue) _queue.Clear(); }
    }
}

namespace Android.Gms.Location
{
    public partial class FusedLocationProviderClient
    {
        internal static void Reset() { lock (Registered) Registered.Clear(); }
    }
}

namespace Android.Gms.Maps
{
    public partial class SupportMapFragment
    {
        internal static void Reset() => Shown = null;
    }
}

namespace Xamarin.Essentials
{
    public static partial class Vibration
    {
        internal static void Reset() => IsVibrating = false;
    }
}
