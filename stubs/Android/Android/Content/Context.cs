// Stands in for Android.Content.Context and ContextWrapper: package, data folders, resources and system services.
// Other parts of the stand-in add their members to these partial classes in their own files.
namespace Android.Content
{
    public abstract partial class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string PowerService = "power";
        public const string NotificationService = "notification";
        public const string KeyguardService = "keyguard";
        public const string AudioService = "audio";
        public const string TelephonySubscriptionService = "telephony_subscription_service";
        public const string TelephonyService = "phone";
        public const string AlarmService = "alarm";
        public const string CameraService = "camera";
        public const string VibratorService = "vibrator";
        public const string BatteryService = "batterymanager";
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";

        public virtual string? PackageName => AndroidStandIn.Phone.PackageName;
        public virtual Context? ApplicationContext => Android.App.Application.Context;
        public Java.IO.File? FilesDir => new(AndroidStandIn.Phone.EnsureDir("files"));
        public Java.IO.File? GetDatabasePath(string name) => new(System.IO.Path.Combine(AndroidStandIn.Phone.EnsureDir("databases"), name));
    }

    public partial class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context? baseContext) { BaseContext = baseContext; }
        public Context? BaseContext { get; protected set; }
    }
}

namespace AndroidStandIn
{
    public static partial class Phone
    {
        // A folder under the app's data folder, made when first asked for.
        public static string EnsureDir(string name)
        {
            var dir = System.IO.Path.Combine(DataDir, name);
            System.IO.Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
