// Stands in for Android.Telephony: received SMS messages, sending SMS (recorded and printed), phone number rules, the phone's own number.
using System.Text.RegularExpressions;

namespace Android.Telephony
{
    public partial class SmsMessage : Java.Lang.Object
    {
        public SmsMessage(string? originatingAddress, string? messageBody) { OriginatingAddress = originatingAddress; MessageBody = messageBody; }
        public string? OriginatingAddress { get; }
        public string? MessageBody { get; }
    }

    public partial class SmsManager : Java.Lang.Object
    {
        public static SmsManager? Default => AndroidStandIn.Phone.Service<SmsManager>();

        /// <summary>
        /// Only records and prints the message: sentIntent and deliveryIntent are never sent, and a
        /// null destination or text is kept as "", where Android throws IllegalArgumentException
        /// for an empty destination or text.
        /// </summary>
        public void SendTextMessage(string? destinationAddress, string? scAddress, string? text, Android.App.PendingIntent? sentIntent, Android.App.PendingIntent? deliveryIntent)
        {
            lock (AndroidStandIn.Phone.SentSms) AndroidStandIn.Phone.SentSms.Add((destinationAddress ?? "", text ?? ""));
            AndroidStandIn.Phone.Print($"sms-sent {destinationAddress}", text ?? "");
        }
    }

    public static partial class PhoneNumberUtils
    {
        // android.telephony.PhoneNumberUtils.isGlobalPhoneNumber: "[\+]?[0-9.-]+".
        public static bool IsGlobalPhoneNumber(string? phoneNumber) => !string.IsNullOrEmpty(phoneNumber) && Regex.IsMatch(phoneNumber, @"^\+?[0-9.-]+\z");
    }

    public partial class TelephonyManager : Java.Lang.Object
    {
        public string? Line1Number => AndroidStandIn.Phone.OwnNumber;
    }

    public partial class SubscriptionManager : Java.Lang.Object
    {
        public static int DefaultSubscriptionId => 1;
        public string GetPhoneNumber(int subscriptionId) => AndroidStandIn.Phone.OwnNumber ?? "";
    }
}

namespace Android.Telephony.Data
{
    public sealed partial class ApnSetting : Java.Lang.Object { }
}

namespace Android.Telecom
{
    public partial class TelecomManager : Java.Lang.Object { }
}
