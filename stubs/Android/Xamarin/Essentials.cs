// Stands in for Xamarin.Essentials: Browser and Email (printed for the host), Connectivity and Vibration (the phone's state).
namespace Xamarin.Essentials
{
    public static partial class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        /// <summary>
        /// launchMode is ignored; the real call opens a Custom Tab for SystemPreferred and a
        /// separate browser for External.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            if (!AndroidStandIn.Phone.BrowserInstalled) throw new global::Android.Content.ActivityNotFoundException();
            AndroidStandIn.Phone.Print("browser", uri);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static partial class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            AndroidStandIn.Phone.Print("email", $"{string.Join(", ", message.To)} | {message.Subject}");
            return Task.CompletedTask;
        }
    }

    public partial class EmailMessage
    {
        public EmailMessage(string subject, string body, params string[] to) { Subject = subject; Body = body; To = to.ToList(); }
        public string? Subject { get; set; }
        public string? Body { get; set; }
        public List<string> To { get; set; } = new();
    }

    public static partial class Connectivity
    {
        /// <summary>
        /// This gives at most one profile, where the real property lists each active connection
        /// type.
        /// </summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            !AndroidStandIn.Phone.NetworkConnected ? [] : [AndroidStandIn.Phone.WifiConnected ? ConnectionProfile.WiFi : ConnectionProfile.Cellular];
    }

    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

    public static partial class Vibration
    {
        public static bool IsVibrating { get; private set; }

        // Repeated pulses keep it on until Cancel; the host sees each change once.
        public static void Vibrate(TimeSpan duration)
        {
            if (!IsVibrating) AndroidStandIn.Phone.Print("device", "vibration on");
            IsVibrating = true;
        }

        public static void Cancel()
        {
            if (IsVibrating) AndroidStandIn.Phone.Print("device", "vibration off");
            IsVibrating = false;
        }
    }
}
