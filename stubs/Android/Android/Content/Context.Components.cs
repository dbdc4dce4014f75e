// Stands in for Android.Content.Context's component, service, resource and permission members (run by StandIn/Components.cs).
using AndroidStandIn;

namespace Android.Content
{
    public abstract partial class Context
    {
        /// <summary>
        /// Only the listed names give a manager here; others, such as the vibrator or location
        /// services, give null, whereas Android returns them.
        /// </summary>
        public virtual Java.Lang.Object? GetSystemService(string name) => name switch
        {
            LayoutInflaterService => Phone.Service<Android.Views.LayoutInflater>(),
            PowerService => Phone.Service<Android.OS.PowerManager>(),
            NotificationService => Phone.Service<Android.App.NotificationManager>(),
            KeyguardService => Phone.Service<Android.App.KeyguardManager>(),
            AudioService => Phone.Service<Android.Media.AudioManager>(),
            TelephonySubscriptionService => Phone.Service<Android.Telephony.SubscriptionManager>(),
            TelephonyService => Phone.Service<Android.Telephony.TelephonyManager>(),
            AlarmService => Phone.Service<Android.App.AlarmManager>(),
            CameraService => Phone.Service<Android.Hardware.Camera2.CameraManager>(),
            ConnectivityService => Phone.Service<Android.Net.ConnectivityManager>(),
            BatteryService => Phone.Service<Android.OS.BatteryManager>(),
            _ => null
        };
        public virtual Java.Lang.Object? GetSystemService(Java.Lang.Class serviceClass) => Phone.Service(serviceClass.Type) as Java.Lang.Object;

        public virtual Android.Content.Res.Resources? Resources => Phone.Service<Android.Content.Res.Resources>();
        public virtual Android.Content.PM.PackageManager? PackageManager => Phone.Service<Android.Content.PM.PackageManager>();
        public virtual ContentResolver? ContentResolver => Phone.Service<ContentResolver>();
        public string GetString(int resId) => Resources!.GetString(resId);
        public string GetString(int resId, params object[] formatArgs) => Resources!.GetString(resId, formatArgs);

        public virtual void StartActivity(Intent intent) => Phone.StartActivity(intent);
        public virtual ComponentName? StartService(Intent intent) => Phone.StartService(intent);
        /// <summary>
        /// Same as StartService here; Android, from API 26, also requires the service to call
        /// StartForeground soon, or it fails the app.
        /// </summary>
        public virtual ComponentName? StartForegroundService(Intent intent) => Phone.StartService(intent);
        public virtual void SendBroadcast(Intent intent) => Phone.SendBroadcast(intent);
        public virtual Android.Content.PM.Permission CheckSelfPermission(string permission) =>
            Phone.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;

        public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet? set, int[] attrs, int defStyleAttr, int defStyleRes) => new();
    }
}
