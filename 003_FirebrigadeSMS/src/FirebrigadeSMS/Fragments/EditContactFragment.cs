/*
 * Shows a form for adding or editing one phone entry, with a name, a number, optional start and
 * contains filters and an incoming-call alert flag. OnCreateView resolves services from the app
 * container, binds the views and fills the form. Edit data comes from the fragment's argument
 * bundle; without arguments the form starts empty for a new entry. On save, the form values are
 * validated and checked for duplicates against IPhoneNumbersStore. An EditContactCommand or
 * AddContactCommand is then sent through the Wolverine message bus, chosen by whether the entry
 * has a positive Id. A contact picker can fill the name and number.
 */
using System.Runtime.Versioning;
using Android.Content;
using Android.OS;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using Firebrigade.Core.Commands;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Google.Android.Material.TextField;
using Microsoft.Extensions.DependencyInjection;
using Wolverine;

namespace FirebrigadeSMS.App.Android.Fragments; 

/// <summary>
/// Fragment for adding or editing a phone contact.
/// </summary>
[SupportedOSPlatform("android28.0")]
public class EditContactFragment : AndroidX.Fragment.App.Fragment {
    #region Private Fields

    private MainActivity activity = null!;
    private IAnalytics analytics = null!;
    private Button bAdd = null!;
    private EditText etName = null!;
    private EditText etValuePhone = null!;
    private TextInputLayout tilName = null!;
    private TextInputLayout tilValuePhone = null!;
    private ImageButton ibAddFromContact = null!;
    private EditText etFilterStart = null!;
    private TextInputLayout tilFilterStart = null!;
    private EditText etFilterContains = null!;
    private TextInputLayout tilFilterContains = null!;
    private CheckBox cbPhoneIsCallAlertNumber = null!;
    private CheckBox cbPhonePrimaryAlarmFilter = null!;
    private View llPhonePrimaryAlarmFilter = null!;
    private TextView tvPhoneGeneralInfo = null!;
    private TextView tvPhonePrimaryFilterInfo = null!;
    /// <summary>
    /// Entry being edited. SaveAsync sends an edit command when its Id is greater than zero and an
    /// add command otherwise.
    /// </summary>
    private PhoneNumber? contactToEdit;
    private IMessageBus messageBus = null!;
    private IPhoneNumbersStore phoneNumberStore = null!;
    /// <summary>
    /// Created in InitUiComponents. OnActivityResult forwards the activity results to it.
    /// </summary>
    private FirebrigadeSMS.Pickers.ContactPicker _contactPicker = null!;

    #endregion

    #region Public Overrides

    /// <summary>
    /// Creates the view for the fragment.
    /// </summary>
    /// <param name="inflater">The layout inflater.</param>
    /// <param name="container">The parent view group.</param>
    /// <param name="savedInstanceState">Saved instance state bundle.</param>
    /// <returns>The inflated view.</returns>
    public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState) {
        // The host activity is required as a MainActivity, because this field is later used for
        // dialogs, string lookups and back navigation.
        activity = Guard.GetRequiredValueOfType<MainActivity>(Activity!, nameof(Activity));

        // Services come from the application-wide container scope, not from a scope owned by this
        // fragment.
        var scope = App.ContainerScope;
        var serviceProvider = scope.ServiceProvider;

        analytics = serviceProvider.GetRequiredService<IAnalytics>();
        messageBus = serviceProvider.GetRequiredService<IMessageBus>();
        phoneNumberStore = serviceProvider.GetRequiredService<IPhoneNumbersStore>();

        // Inflated with a null parent, so the view is not attached to the container here.
        var view = Guard.GetRequiredValueOfType<View>(inflater.Inflate(Resource.Layout.fragment_edit_contact, null), "inflater.Inflate(Resource.Layout.fragment_edit_contact, null)");

        // Must run before PrepareForm and the handler wiring below, which all read the view fields
        // it assigns.
        InitUiComponents(view);

        // Any argument bundle means edit mode. Missing string keys become empty or null values.
        var extras = this.Arguments;
        if (extras != null) {
            var name = extras.GetString("edit_name");
            var phone = extras.GetString("edit_phone");
            var filterStart = extras.GetString("edit_filter_start");
            var filterContains = extras.GetString("edit_filter_contains");
            var incomingAlert = extras.GetBoolean("edit_incoming_call_alert");
            // Without an edit_id the Id is -1, which SaveAsync treats as a new entry because it
            // checks Id <= 0.
            var id = extras.GetLong("edit_id", -1);

            contactToEdit = new PhoneNumber() {
                Id = id,
                Name = name ?? string.Empty,
                Phone = phone ?? string.Empty,
                FilterStart = filterStart,
                FilterContains = filterContains,
                ActivateAlertForIncomingCall = incomingAlert
            };

            // The CheckedChange handlers are attached after this call, so setting the checkboxes
            // here neither opens the accessibility dialog nor runs the visibility toggle.
            PrepareForm(contactToEdit);
        }
        else {
            contactToEdit = new PhoneNumber();
            PrepareForm();
        }

        // The button stays disabled while a save is in progress so a second tap cannot start a
        // parallel save. The finally block re-enables it even when SaveAsync rethrows.
        bAdd.Click += async (_, __) => {
            bAdd.Enabled = false;
            try {
                await SaveAsync();
            }
            finally {
                bAdd.Enabled = true;
            }
        };

        // Reacts only when the box is checked and the accessibility service is off. If the user
        // declines, the box is unchecked again. That uncheck raises this event with IsChecked
        // false, so the dialog does not reopen.
        cbPhoneIsCallAlertNumber.CheckedChange += (_, arg) => {
            if (arg.IsChecked &&
                !FirebrigadeSMS.Helpers.PermissionHelper.IsAccessibilityServiceEnabled(activity)) {
                DialogHelper.ShowYesNoDialog(
                    activity,
                    Resource.String.enable_accessibility_service_title,
                    Resource.String.enable_accessibility_service_msg,
                    Resource.String.enable,
                    Resource.String.disable,
                    onPositiveAction: () => {
                        var context = Guard.GetRequiredValueOfType<Context>(Context, "this.Context");
                        // If the settings screen cannot be opened, a toast is shown instead of
                        // letting the exception escape the dialog callback.
                        try {
                            FirebrigadeSMS.Helpers.PermissionHelper.RequestCallCheckerPermissionIfNeedIt(activity, context);
                        }
                        catch {
                            DialogHelper.ShowToastMessage(context, Resource.String.could_not_open_accessibility_settings);
                        }
                    },
                    onNegativeAction: () => cbPhoneIsCallAlertNumber.Checked = false);
            }
        };

        // Switches between the filter section with its info text and the general info text. It
        // keeps the same three visibility states that PrepareForm sets.
        cbPhonePrimaryAlarmFilter.CheckedChange += (_, arg) => {
            if (arg.IsChecked) {
                llPhonePrimaryAlarmFilter.Visibility = ViewStates.Visible;
                tvPhoneGeneralInfo.Visibility = ViewStates.Gone;
                tvPhonePrimaryFilterInfo.Visibility = ViewStates.Visible;
            }
            else {
                llPhonePrimaryAlarmFilter.Visibility = ViewStates.Gone;
                tvPhoneGeneralInfo.Visibility = ViewStates.Visible;
                tvPhonePrimaryFilterInfo.Visibility = ViewStates.Gone;
            }
        };

        ibAddFromContact.Click += (s, e) => {
            _contactPicker.PickContact((phone, name) => {
                // Spaces and hyphens are removed from the picked number, so "+49 170-123 45"
                // becomes "+4917012345". A null number stays null.
                var cleanPhoneNumber = phone?.Replace(" ", "").Replace("-", "").Trim();
                etValuePhone.Text = cleanPhoneNumber;
                etName.Text = name;
            });
        };

        return view;
    }

    /// <summary>
    /// Handles the result from activity started for result.
    /// </summary>
    /// <param name="requestCode">The request code.</param>
    /// <param name="resultCode">The result code.</param>
    /// <param name="data">The returned intent data.</param>
    [Obsolete]
    public override void OnActivityResult(int requestCode, int resultCode, Intent? data) {
        base.OnActivityResult(requestCode, resultCode, data);
        // The raw int result code is cast to the Android Result enum that the picker expects.
        _contactPicker?.OnActivityResult(requestCode, (global::Android.App.Result)resultCode, data);
    }

    #endregion
    #region Public Functions

    /// <summary>
    /// Populates the form with existing phone contact values.
    /// </summary>
    /// <param name="phone">The contact to edit or null for new contact.</param>
    public void PrepareForm(PhoneNumber? phone = null) {
        // For an existing entry, the filter section is shown if either filter is non-empty. With a
        // null argument, the checkbox and visibility states are left as they are.
        if (phone != null) {
            if (!string.IsNullOrEmpty(phone.FilterStart) ||
                !string.IsNullOrEmpty(phone.FilterContains)) {
                cbPhonePrimaryAlarmFilter.Checked = true;
                llPhonePrimaryAlarmFilter.Visibility = ViewStates.Visible;
                tvPhoneGeneralInfo.Visibility = ViewStates.Gone;
                tvPhonePrimaryFilterInfo.Visibility = ViewStates.Visible;
            }
            else {
                llPhonePrimaryAlarmFilter.Visibility = ViewStates.Gone;
                tvPhoneGeneralInfo.Visibility = ViewStates.Visible;
                tvPhonePrimaryFilterInfo.Visibility = ViewStates.Gone;
            }
        }

        // Text fields are set from the entry, or cleared when the argument is null.
        etName.Text = phone?.Name;
        etValuePhone.Text = phone?.Phone;
        etFilterStart.Text = phone?.FilterStart;
        etFilterContains.Text = phone?.FilterContains;
        // Clears validation errors left from an earlier save attempt.
        tilName.Error = string.Empty;
        tilValuePhone.Error = string.Empty;
        // When PrepareForm is called after OnCreateView, this assignment runs the call-alert
        // handler and may open the accessibility dialog.
        cbPhoneIsCallAlertNumber.Checked = phone?.ActivateAlertForIncomingCall ?? false;

        // Replaces the edited entry, so a null argument switches the form to add mode.
        contactToEdit = phone ?? new PhoneNumber();
    }

    #endregion
    #region Private Functions

    /// <summary>
    /// Initializes UI components by finding views in the layout.
    /// </summary>
    /// <param name="view">The inflated layout view.</param>
    private void InitUiComponents(View view) {
        bAdd = view.FindRequiredViewById<Button>(Resource.Id.b_edit_contact, "Resource.Id.b_edit_contact");
        etName = view.FindRequiredViewById<EditText>(Resource.Id.et_edit_contact_name, "Resource.Id.et_edit_contact_name");
        tilName = view.FindRequiredViewById<TextInputLayout>(Resource.Id.til_edit_contact_name, "Resource.Id.til_edit_contact_name");
        etValuePhone = view.FindRequiredViewById<EditText>(Resource.Id.et_edit_contact_phone, "Resource.Id.et_edit_contact_phone");
        tilValuePhone = view.FindRequiredViewById<TextInputLayout>(Resource.Id.til_edit_contact_phone, "Resource.Id.til_edit_contact_phone");
        etFilterStart = view.FindRequiredViewById<EditText>(Resource.Id.et_edit_contact_filter_start, "Resource.Id.et_edit_contact_filter_start");
        tilFilterStart = view.FindRequiredViewById<TextInputLayout>(Resource.Id.til_edit_contact_filter_start, "Resource.Id.til_edit_contact_filter_start");
        etFilterContains = view.FindRequiredViewById<EditText>(Resource.Id.et_edit_contact_filter_contains, "Resource.Id.et_edit_contact_filter_contains");
        tilFilterContains = view.FindRequiredViewById<TextInputLayout>(Resource.Id.til_edit_contact_filter_contains, "Resource.Id.til_edit_contact_filter_contains");
        ibAddFromContact = view.FindRequiredViewById<ImageButton>(Resource.Id.ib_edit_contact_contact, "Resource.Id.ib_edit_contact_contact");
        cbPhoneIsCallAlertNumber = view.FindRequiredViewById<CheckBox>(Resource.Id.cb_phone_is_call_alert_number, "Resource.Id.cb_phone_is_call_alert_number");
        cbPhonePrimaryAlarmFilter = view.FindRequiredViewById<CheckBox>(Resource.Id.cb_phone_primary_alarm_filter, "Resource.Id.cb_phone_primary_alarm_filter");
        llPhonePrimaryAlarmFilter = view.FindRequiredViewById<View>(Resource.Id.ll_edit_contact_primary_filters, "Resource.Id.ll_edit_contact_primary_filters");
        tvPhoneGeneralInfo = view.FindRequiredViewById<TextView>(Resource.Id.tv_phoneGeneralInfo, "Resource.Id.tv_phoneGeneralInfo");
        tvPhonePrimaryFilterInfo = view.FindRequiredViewById<TextView>(Resource.Id.tv_phonePrimaryAlarmInfo, "Resource.Id.tv_phonePrimaryAlarmInfo");

        // Initialize contact picker
        _contactPicker = new FirebrigadeSMS.Pickers.ContactPicker(this);
    }

    /// <summary>
    /// Validates and saves the contact using Wolverine commands.
    /// </summary>
    private async Task SaveAsync() {
        try {
            var isDataOk = true;
            var name = etName.Text;
            var phone = etValuePhone.Text;
            var filterStart = etFilterStart.Text;
            var filterContains = etFilterContains.Text;
            // Falls back to false if the checkbox reference is null.
            var isChecked = cbPhoneIsCallAlertNumber?.Checked ?? false;

            // Validation
            if (string.IsNullOrWhiteSpace(phone)) {
                isDataOk = false;
                tilValuePhone.Error = activity.GetString(Resource.String.message_not_valid_phone);
            }
            else if (!global::Android.Telephony.PhoneNumberUtils.IsGlobalPhoneNumber(phone)) {
                isDataOk = false;
                tilValuePhone.Error = activity.GetString(Resource.String.message_is_no_global_phone);
            }

            // An empty name falls back to the number, so name "" with phone "+4930123" is saved
            // under the name "+4930123". A whitespace-only name is kept unchanged.
            if (string.IsNullOrEmpty(name)) {
                name = phone;
            }

            if (!isDataOk) {
                return;
            }

            // An entry with a non-positive Id is replaced by a fresh object, which sends it down
            // the add branch below.
            if (contactToEdit == null || contactToEdit.Id <= 0) {
                contactToEdit = new PhoneNumber();
            }

            // Filter text is discarded when the primary filter box is unchecked, even if the
            // filter fields still hold values.
            if (!cbPhonePrimaryAlarmFilter.Checked) {
                filterStart = string.Empty;
                filterContains = string.Empty;
            }

            // Update local model
            contactToEdit.Name = name;
            contactToEdit.Phone = phone;
            contactToEdit.FilterStart = filterStart;
            contactToEdit.FilterContains = filterContains;
            contactToEdit.ActivateAlertForIncomingCall = isChecked;

            // The duplicate checks use exact, case-sensitive string comparison on name and number.
            var phoneList = phoneNumberStore.Get();
            if (contactToEdit.Id > 0) {
                // In edit mode the entry's own Id is excluded, so saving it unchanged does not
                // count as a duplicate of itself.
                if (phoneList.Any(c => c.Id != contactToEdit.Id && c.Name == name)) {
                    DialogHelper.ShowToastMessage(activity, Resource.String.error_duplicate_name);
                    return;
                }
                if (phoneList.Any(c => c.Id != contactToEdit.Id && c.Phone == phone)) {
                    DialogHelper.ShowToastMessage(activity, Resource.String.error_duplicate_number);
                    return;
                }

                var editCommand = new EditContactCommand(contactToEdit.Id, name, phone, filterStart, filterContains, isChecked);
                // Awaits the command handler, so a failure in the handler surfaces in the catch
                // below.
                await messageBus.InvokeAsync(editCommand);
            }
            else {
                // In add mode every stored entry counts, so any existing matching name or number
                // blocks the add.
                if (phoneList.Any(c => c.Name == name)) {
                    DialogHelper.ShowToastMessage(activity, Resource.String.error_duplicate_name);
                    return;
                }
                if (phoneList.Any(c => c.Phone == phone)) {
                    DialogHelper.ShowToastMessage(activity, Resource.String.error_duplicate_number);
                    return;
                }

                var addCommand = new AddContactCommand(name, phone, filterStart, filterContains, isChecked);
                await messageBus.InvokeAsync(addCommand);
            }

            // Only a successful command reaches this point. The toast is shown and the fragment is
            // left through the activity's back handling.
            DialogHelper.ShowToastMessage(activity, Resource.String.data_saved);
            activity.OnBackPressed();
        }
        catch (Exception ex) {
            // The exception is reported and rethrown. The click handler's finally block still
            // re-enables the save button.
            analytics.TrackException(ex);
            throw;
        }
    }

    #endregion
}
