/*
 * Drives the alert filter test in settings. Two text fields are prefilled with a sample message
 * and a phone number, and the test button sends that text as an SMS, with a timestamp appended, to
 * the given number. The sample text is the first stored filter entry found, and the number is the
 * last one used or, with permission, the device's own line number. A missing number or text shows
 * a toast and sends nothing.
 */
using Android;
using Android.Content;
using Android.Locations;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using FirebrigadeSMS.Helpers;
using System.Globalization;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android.Controllers;

/// <summary>
/// Settings section controller alert test
/// </summary>
/// <seealso cref="BaseSettingsSectionController" />
[SupportedOSPlatform("android28.0")]
public class SettingsSectionControllerAlertTest : BaseSettingsSectionController
{
    /// <summary>
    /// The root.
    /// </summary>
    private readonly View _root;
    /// <summary>
    /// The fragment.
    /// </summary>
    private readonly AndroidX.Fragment.App.Fragment _fragment;
    /// <summary>
    /// The context.
    /// </summary>
    private readonly Context _context;
    /// <summary>
    /// The activity.
    /// </summary>
    private readonly AndroidX.Fragment.App.FragmentActivity _activity;

    /// <summary>
    /// Filled by InitUIElements and null until then, hence the null-forgiving dereferences below.
    /// </summary>
    private EditText? etTestAlertFilterText;
    private EditText? etTestAlertFilterPn;
    private Button? bTestAlertFilter;

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsSectionControllerAlertTest"/> class.
    /// </summary>
    /// <param name="root">The root.</param>
    /// <param name="fragment">The fragment.</param>
    public SettingsSectionControllerAlertTest(View root, AndroidX.Fragment.App.Fragment fragment)
    {
        ArgumentNullException.ThrowIfNull(root);
        ArgumentNullException.ThrowIfNull(fragment);

        this._root = root;
        this._fragment = fragment;
        this._context = Guard.GetRequiredValueOfType<Context>(this._root.Context, nameof(this._root.Context));
        this._activity =
            Guard.GetRequiredValueOfType<AndroidX.Fragment.App.FragmentActivity>(this._fragment.Activity, nameof(this._fragment.Activity));

        // Init runs last so _root, _context and _activity are already set for the overrides it
        // reaches.
        this.Init();
    }

    /// <summary>
    /// Initializes the user interface elements.
    /// </summary>
    public override void InitUIElements()
    {
        this.etTestAlertFilterText ??= this._root.FindRequiredViewById<EditText>(Resource.Id.et_alert_test_filter_sms);
        this.etTestAlertFilterPn ??= this._root.FindRequiredViewById<EditText>(Resource.Id.et_alert_test_filter_pn);
        this.bTestAlertFilter ??= this._root.FindRequiredViewById<Button>(Resource.Id.b_settings_test_filter);
    }

    /// <summary>
    /// Loads the data for section.
    /// </summary>
    public override void LoadDataForSection()
    {
        // Only empty or whitespace-only fields are prefilled, so text the user has typed survives
        // a reload of the section.
        if (string.IsNullOrWhiteSpace(this.etTestAlertFilterText!.Text))
        {
            this.etTestAlertFilterText!.Text = this.GetTestSmsText();
        }

        if (string.IsNullOrWhiteSpace(this.etTestAlertFilterPn!.Text))
        {
            this.etTestAlertFilterPn!.Text = this.GetTestPhoneNumber();
        }
    }

    /// <summary>
    /// Registers the listeners.
    /// </summary>
    public override void RegisterListeners()
    {
        if (this.ListenersRegistered) return;

        this.bTestAlertFilter!.Click += (a, b) =>
        {
            // The button is disabled while the send runs and re-enabled in finally, so it comes
            // back even when StartTestAlarmFiltr rethrows.
            this.bTestAlertFilter.Enabled = false;
            try
            {
                this.StartTestAlarmFiltr();
            }
            finally
            {
                this.bTestAlertFilter.Enabled = true;
            }
        };
    }

    /// <summary>
    /// Starts the test alarm filtr.
    /// </summary>
    private void StartTestAlarmFiltr()
    {
        try
        {
            var pn = this.etTestAlertFilterPn!.Text;
            var textMessage = this.etTestAlertFilterText!.Text;

            // These checks use IsNullOrEmpty, so a field containing only spaces passes and is used
            // as is.
            if (string.IsNullOrEmpty(pn))
            {
                DialogHelper.ShowToastMessage(this._activity, this._context.GetString(Resource.String.not_value_for_phone_number_text), ToastLength.Short);
                return;
            }

            if (string.IsNullOrEmpty(textMessage))
            {
                DialogHelper.ShowToastMessage(this._activity, this._context.GetString(Resource.String.empty_text_message_text_for_test), ToastLength.Short);
                return;
            }

            // The number is saved before sending, so GetTestPhoneNumber offers it next time even
            // if the send throws.
            this._preferences.SetValue("PrefsAlertTestPhoneNumber", pn);

            var dateTimeNow = DateTimeOffset.Now.ToString("G", CultureInfo.CurrentCulture);
            // Trailing whitespace is trimmed, then the current time in the culture's general
            // date/time pattern is added in brackets; text "ALARM  " becomes "ALARM [", then the
            // time, then "]".
            var message = textMessage.TrimEnd() + " [" + dateTimeNow + "]";

            SmsHelper.SendSmsMessage(this._activity, this._analytics, pn, message);
            DialogHelper.ShowToastMessage(this._activity, Resource.String.test_message_text_filter_info, ToastLength.Short);
        }
        catch (Exception e)
        {
            this._analytics.TrackException(e);
            throw;
        }
    }

    /// <summary>
    /// Gets the test SMS text.
    /// </summary>
    /// <returns></returns>
    private string GetTestSmsText()
    {
        // Filter keys are tried in this order, and the first one that yields an entry wins.
        List<string> keys =
        [
            "alert_filter_start",
            "alert_filter_contains",
            "global_filter_start_with",
            "global_filter_contains"
        ];

        // Each stored value is split on semicolons, with entries trimmed and empties dropped, and
        // its first entry is taken; a stored " ; FIRE ;X" yields FIRE. The query is lazy, so the
        // loop returns on the first hit without reading later keys.
        foreach (var text in from key in keys
                 let preparedValues = this._preferences.GetValue(key, string.Empty).Split(';', StringSplitOptions.TrimEntries |
                     StringSplitOptions.RemoveEmptyEntries)
                 let text = preparedValues.FirstOrDefault()
                 where !string.IsNullOrWhiteSpace(text)
                 select text)
        {
            return text;
        }

        return string.Empty;
    }

    /// <summary>
    /// Gets the test phone number.
    /// </summary>
    /// <returns></returns>
    private string GetTestPhoneNumber()
    {
        // A previously used test number takes priority over the device's own number.
        var savedPhoneNumber = this._preferences.GetValue("PrefsAlertTestPhoneNumber", string.Empty);

        if (!string.IsNullOrWhiteSpace(savedPhoneNumber))
        {
            return savedPhoneNumber;
        }

        // Without the ReadPhoneNumbers permission the telephony services are not queried at all.
        if (!PermissionHelper.HasPermission(this._context, Manifest.Permission.ReadPhoneNumbers))
        {
            return string.Empty;
        }

        try
        {
            // From API 33 the number comes from SubscriptionManager for the default subscription,
            // and before that from TelephonyManager.Line1Number; a null service or number becomes
            // an empty string.
            if (OperatingSystem.IsAndroidVersionAtLeast(33))
            {
                return (this._context.GetSystemService(Context.TelephonySubscriptionService) as SubscriptionManager)
                    ?.GetPhoneNumber(SubscriptionManager.DefaultSubscriptionId)?
                    .Trim() ?? string.Empty;
            }

            return (this._context.GetSystemService(Context.TelephonyService) as TelephonyManager)
                ?.Line1Number?
                .Trim() ?? string.Empty;
        }
        catch (Java.Lang.SecurityException)
        {
            // A SecurityException from the telephony call also falls back to an empty string,
            // leaving the field blank.
            return string.Empty;
        }
    }
}
