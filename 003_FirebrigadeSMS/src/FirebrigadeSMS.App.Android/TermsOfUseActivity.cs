/*
 * Shows the Terms of Use screen with a close button. A download button appears only when the
 * device's first locale language is Czech, and it opens the Czech terms PDF through an ACTION_VIEW
 * intent. If no installed app can handle that intent, a short toast is shown instead.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android;

/// <summary>
/// Displays the Terms of Use and provides a link to download the terms PDF.
/// </summary>
[Activity(
    Name = "com.lornevex.firebrigadesms.App.Android.TermsOfUseActivity",
    Label = "@string/menu_terms_of_use",
    Theme = "@style/Theme.MaterialComponents.Light.NoActionBar",
    ScreenOrientation = ScreenOrientation.Portrait,
    Exported = false)]
[SupportedOSPlatform("android28.0")]
public class TermsOfUseActivity : Activity
{
    private const string CzechTermsUrl = "https://terms.example/terms-of-use-cs.pdf";

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        SetContentView(Resource.Layout.sub_activity_terms_of_use);

        // The second argument is the resource name that matches the ID.
        var downloadButton = this.FindRequiredViewById<Button>(Resource.Id.button_download_terms, "Resource.Id.button_download_terms");
        var closeButton = this.FindRequiredViewById<Button>(Resource.Id.button_close_terms, "Resource.Id.button_close_terms");

        // If any link in this chain is null, the language is null. string.Equals then returns
        // false, so the button stays hidden. The comparison ignores case, so "CS" also matches.
        var language = Resources?.Configuration?.Locales?.Get(0)?.Language;
        downloadButton.Visibility = string.Equals(language, "cs", StringComparison.OrdinalIgnoreCase)
            ? ViewStates.Visible
            : ViewStates.Gone;
        // The handler is attached even when the button is Gone, but a Gone button cannot be
        // clicked.
        downloadButton.Click += OpenCzechTerms;

        closeButton.Click += (_, _) => Finish();
    }

    private void OpenCzechTerms(object? sender, EventArgs args)
    {
        try
        {
            // StartActivity throws ActivityNotFoundException when no app can view this URI.
            // Catching it keeps the activity running.
            var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(CzechTermsUrl));
            StartActivity(intent);
        }
        catch (ActivityNotFoundException)
        {
            DialogHelper.ShowToastMessage(this, Resource.String.terms_of_use_browser_not_found, ToastLength.Short);
        }
    }
}
