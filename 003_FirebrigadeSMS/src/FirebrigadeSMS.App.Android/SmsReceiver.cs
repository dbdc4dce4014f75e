/*
 * Receives SMS delivery broadcasts, joins the parts of a multipart message into one body, and
 * passes the sender number and body to SmsProcessingService through a foreground-service start.
 * Any exception raised while reading the message or starting the service is logged and not
 * rethrown.
 */
using Android.App;
using Android.Content;
using Android.Provider;
using Android.Telephony;
using Android.Util;
using AndroidX.Core.Content;
using Firebrigade.Core.Helpers;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android;

/// <summary>
/// Broadcast receiver for incoming SMS messages that handles alert notifications.
/// </summary>
[BroadcastReceiver(Enabled = true, Label = "Sms Receiver", Exported = true, Permission = "android.permission.BROADCAST_SMS")]
[IntentFilter(new[] { Telephony.Sms.Intents.SmsDeliverAction, Telephony.Sms.Intents.SmsReceivedAction }, Priority = 1000)]
[SupportedOSPlatform("android28.0")]
public class SmsReceiver : BroadcastReceiver
{
    public override void OnReceive(Context? context, Intent? intent)
    {
        // Both arguments are passed through Guard before use, and that happens outside the try
        // block below.
        var receivedContext = Guard.GetRequiredValueOfType(context);
        var receivedIntent = Guard.GetRequiredValueOfType(intent);

        try
        {
            // GetMessagesFromIntent rebuilds the SmsMessage parts carried in the broadcast intent.
            var messages = Telephony.Sms.Intents.GetMessagesFromIntent(receivedIntent);
            if (messages is null || messages.Length == 0)
                return;

            // The parts of a long SMS arrive together in one broadcast: they are one message.
            var phoneNumber = messages[0].OriginatingAddress ?? string.Empty;
            // The parts are joined in array order with no separator. For example, parts "Fire at"
            // and " depot" become "Fire at depot".
            var body = string.Concat(messages.Select(message => message.MessageBody));

            var serviceIntent = new Intent(receivedContext, typeof(SmsProcessingService));
            serviceIntent.PutExtra(SmsProcessingService.PhoneNumberExtra, phoneNumber);
            serviceIntent.PutExtra(SmsProcessingService.MessageExtra, body);

            // Processing happens in the service rather than in OnReceive because the wait for the
            // alert window can outlast this broadcast; the service calls StartForeground as its
            // first step.
            ContextCompat.StartForegroundService(receivedContext, serviceIntent);
        }
        catch (Exception ex)
        {
            Log.Error(nameof(SmsReceiver), $"SMS processing failed: {ex}");
        }
    }
}
