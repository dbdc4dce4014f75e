/*
 * Opens the device's email composer with a localized subject and body addressed to the given
 * email, returning without waiting for the composer.
 */
using Xamarin.Essentials;

namespace FirebrigadeSMS.Helpers;

public static class AppShortcuts
{
    public static void SendReport(Activity activity, string email, int subjectResId, int bodyResId)
    {
        _ = Email.ComposeAsync(new EmailMessage(activity.GetString(subjectResId), activity.GetString(bodyResId), email));
    }
}
