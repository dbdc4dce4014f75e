// Stands in for the phone's own state the host sets and shows: locale, position, network and the routes to the stand-in servers, battery, torch, sound.
namespace AndroidStandIn
{
    public static partial class Phone
    {
        public static string LocaleTag { get; set; } = "cs-CZ";

        // Null until the host's `location` sets it.
        public static Android.Locations.Location? Location { get; private set; }
        public static void SetLocation(double latitude, double longitude)
        {
            Location = new Android.Locations.Location("fused") { Latitude = latitude, Longitude = longitude, Accuracy = 5, Time = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
            Android.Gms.Location.FusedLocationProviderClient.LocationChanged();
        }

        public static bool NetworkConnected { get; set; } = true;
        public static bool WifiConnected { get; set; } = true;
        // Host name -> "127.0.0.1:port" of its stand-in server (AndroidStandIn.Servers); no other host is reachable.
        public static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> Routes = new(System.StringComparer.OrdinalIgnoreCase);

        public static int BatteryLevel { get; set; } = 100;
        public static bool BatteryCharging { get; set; }

        // The sound a MediaPlayer plays now (raw resource name or file path), or null.
        public static string? Sound { get; internal set; }

        // The device's state, one "<part> <state>" line each, for the host's `device` command.
        public static IEnumerable<string> DeviceState()
        {
            var audio = Service<Android.Media.AudioManager>();
            yield return $"sound {Sound ?? "none"}";
            yield return $"vibration {(Xamarin.Essentials.Vibration.IsVibrating ? "on" : "off")}";
            yield return $"torch {(Service<Android.Hardware.Camera2.CameraManager>().TorchOn ? "on" : "off")}";
            yield return $"ringer {audio.RingerMode.ToString().ToLowerInvariant()}";
            yield return $"volume music {audio.GetStreamVolume(Android.Media.Stream.Music)}/{audio.GetStreamMaxVolume(Android.Media.Stream.Music)}";
            yield return Location is { } l ? $"location {l.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)} {l.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)}" : "location unknown";
            yield return $"battery {BatteryLevel}%{(BatteryCharging ? " charging" : "")}";
            yield return $"network {(NetworkConnected ? WifiConnected ? "wifi" : "mobile" : "off")}";
        }
    }
}
