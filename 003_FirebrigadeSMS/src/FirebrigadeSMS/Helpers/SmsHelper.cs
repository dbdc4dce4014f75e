/*
 * Sends one text SMS after making sure the SMS and phone-state permissions are held. If they are
 * not, the permission requests start, a toast tells the user, and nothing is sent. Any exception
 * is reported to analytics and then rethrown.
 */
using System.Runtime.Versioning;
using Android.App;
using Android.Telephony;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;

namespace FirebrigadeSMS.Helpers;

[SupportedOSPlatform("android28.0")]
public static class SmsHelper
{
    public static void SendSmsMessage(Activity act, IAnalytics analytics, string phone, string message)
    {
        // An empty phone number or message returns silently, before any permission check or
        // request.
        if (string.IsNullOrEmpty(phone) || string.IsNullOrEmpty(message)) { return; }

        try
        {
            if (!PermissionHelper.HasSendSmsPermission(act))
            {
                DialogHelper.ShowToastMessage(act, act.GetString(Resource.String.permission_note));
                return;
            }

            SmsManager smsManager;
            // From ApiAndroid12 the manager comes from the application context's system service;
            // older versions use SmsManager.Default.
            if ((int)Android.OS.Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid12)
            {
                smsManager = Guard
                    .GetRequiredValueOfType<SmsManager>(
                        Android.App.Application.Context
                            .GetSystemService(Java.Lang.Class.FromType(typeof(SmsManager))),
                        "Application.Context.GetSystemService(Java.Lang.Class.FromType(typeof(SmsManager)))");
            }
            else
            {
                smsManager = Guard.GetRequiredValueOfType<SmsManager>(SmsManager.Default, $"{nameof(SmsManager)}.{nameof(SmsManager.Default)}");
            }

            // The null service centre and null sent and delivery intents mean the default centre
            // is used and no outcome is reported back.
            smsManager.SendTextMessage(phone, null, message, null, null);
        }
        catch (Exception ex)
        {
            analytics.TrackException(ex);
            // A bare throw keeps the original stack trace, so the caller still sees the failure
            // after it is tracked.
            throw;
        }
    }
}
