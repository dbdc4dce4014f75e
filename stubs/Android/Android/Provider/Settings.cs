// Stands in for Android.Provider Settings (settings screens, secure settings) and Telephony.Sms.Intents (the SMS the host delivers).
using Android.Content;

namespace Android.Provider
{
    public partial class Settings
    {
        public const string ActionNotificationPolicyAccessSettings = "android.settings.NOTIFICATION_POLICY_ACCESS_SETTINGS";
        public const string ActionAccessibilitySettings = "android.settings.ACCESSIBILITY_SETTINGS";
        public const string ActionManageOverlayPermission = "android.settings.action.MANAGE_OVERLAY_PERMISSION";
        public const string ActionManageAppUseFullScreenIntent = "android.settings.MANAGE_APP_USE_FULL_SCREEN_INTENT";
        public const string ActionManageAppAllFilesAccessPermission = "android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION";
        public const string ActionNotificationListenerSettings = "android.settings.ACTION_NOTIFICATION_LISTENER_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

        public static bool CanDrawOverlays(Context? context) => AndroidStandIn.Phone.IsGranted(Android.Manifest.Permission.SystemAlertWindow);

        public sealed partial class Secure
        {
            public static string? GetString(ContentResolver? resolver, string name) => AndroidStandIn.Phone.SecureSettings.GetValueOrDefault(name);
        }
    }

    public sealed partial class Telephony
    {
        public sealed partial class Sms
        {
            public static partial class Intents
            {
                public const string SmsDeliverAction = "android.provider.Telephony.SMS_DELIVER";
                public const string SmsReceivedAction = "android.provider.Telephony.SMS_RECEIVED";

                /// <summary>
                /// The pdus extra holds SmsMessage objects here, while real intents carry raw PDU
                /// byte arrays that this call decodes.
                /// </summary>
                public static Android.Telephony.SmsMessage[]? GetMessagesFromIntent(Intent intent) =>
                    intent.ExtrasStore.Get("pdus") as Android.Telephony.SmsMessage[];
            }
        }
    }
}
