// Stands in for Android.Manifest: the platform's permission names.
namespace Android
{
    public static partial class Manifest
    {
        public static partial class Permission
        {
            /// <summary>
            /// Only these permission names exist here; the real Manifest.Permission has many more,
            /// with the same android.permission strings.
            /// </summary>
            public const string ReceiveSms = "android.permission.RECEIVE_SMS";
            public const string SendSms = "android.permission.SEND_SMS";
            public const string ReceiveBootCompleted = "android.permission.RECEIVE_BOOT_COMPLETED";
            public const string Internet = "android.permission.INTERNET";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string Vibrate = "android.permission.VIBRATE";
            public const string WakeLock = "android.permission.WAKE_LOCK";
            public const string DisableKeyguard = "android.permission.DISABLE_KEYGUARD";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string ReadPhoneNumbers = "android.permission.READ_PHONE_NUMBERS";
            public const string AccessWifiState = "android.permission.ACCESS_WIFI_STATE";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string UseFullScreenIntent = "android.permission.USE_FULL_SCREEN_INTENT";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
            public const string SystemAlertWindow = "android.permission.SYSTEM_ALERT_WINDOW";
            public const string Camera = "android.permission.CAMERA";
            public const string Flashlight = "android.permission.FLASHLIGHT";
            public const string RequestCompanionRunInBackground = "android.permission.REQUEST_COMPANION_RUN_IN_BACKGROUND";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string RequestIgnoreBatteryOptimizations = "android.permission.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
            public const string ForegroundService = "android.permission.FOREGROUND_SERVICE";
            public const string BindNotificationListenerService = "android.permission.BIND_NOTIFICATION_LISTENER_SERVICE";
            public const string AccessNotificationPolicy = "android.permission.ACCESS_NOTIFICATION_POLICY";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
            public const string ManageExternalStorage = "android.permission.MANAGE_EXTERNAL_STORAGE";
            public const string ActivityRecognition = "android.permission.ACTIVITY_RECOGNITION";
        }
    }
}
