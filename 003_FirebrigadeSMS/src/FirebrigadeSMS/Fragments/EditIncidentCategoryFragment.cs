/*
 * Shows a form that creates or edits one incident category by name, key filter and colour, and can
 * fire a test alert for it. OnCreateView resolves the services and binds the views, then
 * LoadCategoryFromArguments fills incidentCategoryToEdit and selectedColor from the "cat_id"
 * argument or starts a blank category. The save button and the test button both go through
 * SaveIncidentCategory, which checks the input against every stored category before writing. The
 * test path saves without navigating back, then opens the alert screen with a generated message.
 * The colour picker changes selectedColor, and only a successful save stores it.
 */
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using AndroidX.Fragment.App;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using FirebrigadeSMS.Adapters;
using FirebrigadeSMS.Interfaces;
using FirebrigadeSMS.App.Android;
using Google.Android.Material.TextField;
using System;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Google.Android.Material.Dialog;
using Firebrigade.Core.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace FirebrigadeSMS.App.Android.Fragments;

[SupportedOSPlatform("android28.0")]
public class EditIncidentCategoryFragment : Fragment
{
    private MainActivity _activity;
    private IAnalytics _analytics;
    private IIncidentCategoryStore _incidentCategoryStore;
    private IActiveAlarmService _activeAlarmService;
    private IAlertDeduplicationHelper _alertDeduplicationHelper;
    private ILoaderService _loaderService;
    /// <summary>
    /// Category bound to the form; replaced by a new IncidentCategory when no stored one is found,
    /// and replaced again in SaveIncidentCategory when its Id is zero or below.
    /// </summary>
    private IncidentCategory incidentCategoryToEdit;
    private Button bAdd, bPickColor, bTestCategoryAlert;
    private EditText etCatName;
    private TextInputLayout tilCatName;
    private EditText etCatKeyFilter;
    private TextInputLayout tilCatKeyFilter;
    /// <summary>
    /// Colour kept as an int; the picker button's background shows it and SaveIncidentCategory
    /// copies it into the category.
    /// </summary>
    private int selectedColor = Color.Red;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        _activity = Guard.GetRequiredValueOfType<MainActivity>(Activity, nameof(Activity));

        // Get required services
        var sp = App.ContainerScope!.ServiceProvider;
        _analytics = sp.GetRequiredService<IAnalytics>();
        _incidentCategoryStore = sp.GetRequiredService<IIncidentCategoryStore>();
        // These three use ??= so a service kept from an earlier view creation is reused, while the
        // two lines above always resolve afresh.
        _activeAlarmService ??= sp.GetRequiredService<IActiveAlarmService>();
        _alertDeduplicationHelper ??= sp.GetRequiredService<IAlertDeduplicationHelper>();
        _loaderService ??= sp.GetRequiredService<ILoaderService>();

        var view = Guard.GetRequiredValueOfType<View>(
            inflater.Inflate(Resource.Layout.fragment_edit_incident_category, container, false),
            "inflater.Inflate(Resource.Layout.fragment_edit_incident_category, container, false)");

        bAdd = Guard.GetRequiredValueOfType<Button>(view.FindViewById<Button>(Resource.Id.b_edit_category),
            "view.FindViewById<Button>(Resource.Id.b_edit_category)");

        bTestCategoryAlert = Guard.GetRequiredValueOfType<Button>(view.FindViewById<Button>(Resource.Id.b_test_category_alert),
            "view.FindViewById<Button>(Resource.Id.b_test_category_alert)");

        etCatName = view.FindRequiredViewById<EditText>(Resource.Id.et_edit_category_name, "Resource.Id.et_edit_category_name");
        tilCatName = view.FindRequiredViewById<TextInputLayout>(Resource.Id.til_edit_category_name, "Resource.Id.til_edit_category_name");
        etCatKeyFilter = view.FindRequiredViewById<EditText>(Resource.Id.et_edit_category_key_filter, "Resource.Id.et_edit_category_key_filter");
        tilCatKeyFilter = view.FindRequiredViewById<TextInputLayout>(Resource.Id.til_edit_category_key_filter, "Resource.Id.til_edit_category_key_filter");
        bPickColor = view.FindRequiredViewById<Button>(Resource.Id.b_edit_cat_color, "Resource.Id.b_edit_cat_color");
        // Paints the default red first; LoadCategoryFromArguments repaints only when an existing
        // category is loaded.
        bPickColor.SetBackgroundColor(new Color(selectedColor));

        // Must run after the views are bound, because it writes the text fields and toggles the
        // test button.
        LoadCategoryFromArguments();

        bAdd.Click += (a, b) =>
        {
            // Disabling blocks a second tap during the save; finally re-enables the button even
            // when SaveIncidentCategory throws.
            bAdd.Enabled = false;
            try
            {
                if (SaveIncidentCategory())
                {
                    // No toast on false, because SaveIncidentCategory has already shown why it
                    // rejected the input.
                    DialogHelper.ShowToastMessage(_activity, Resource.String.message_saved, ToastLength.Short);
                }
            }
            finally
            {
                bAdd.Enabled = true;
            }
        };
        bPickColor.Click += (a, b) => ShowColorPicker();
        bTestCategoryAlert.Click += async (a, b) =>
        {
            bTestCategoryAlert.Enabled = false;
            _analytics.PublishInfo("Test alarm from edit inciden category.");
            try
            {
                // The loader service runs the test, and the finally block re-enables the button
                // only once that awaited run completes or fails.
                await _loaderService.RunWithLoaderAsync(_activity, async () => await MakeAlertTest());
            }
            finally
            {
                bTestCategoryAlert.Enabled = true;
            }
        };

        return view;
    }

    /// <summary>
    /// A missing, empty or non-numeric "cat_id", an id outside int range, or an id the store does
    /// not return all lead to a fresh category with the test button hidden, so the test is offered
    /// only for a category loaded from the store.
    /// </summary>
    private void LoadCategoryFromArguments()
    {
        var catId = Arguments?.GetString("cat_id");
        if (!string.IsNullOrEmpty(catId) && int.TryParse(catId, out int catIdInt))
        {
            incidentCategoryToEdit = _incidentCategoryStore.GetById(catIdInt);
        }

        if (incidentCategoryToEdit == null)
        {
            incidentCategoryToEdit = new IncidentCategory();
            bTestCategoryAlert.Visibility = ViewStates.Gone;
            selectedColor = Color.Red;
        }
        else
        {
            etCatName.Text = incidentCategoryToEdit.Name;
            etCatKeyFilter.Text = incidentCategoryToEdit.KeyFiletr;
            selectedColor = incidentCategoryToEdit.Color;
            bPickColor.SetBackgroundColor(new Color(selectedColor));
            bTestCategoryAlert.Visibility = ViewStates.Visible;
        }

        tilCatName.Error = string.Empty;
        tilCatKeyFilter.Error = string.Empty;
    }

    // True when the category was saved.
    private bool SaveIncidentCategory(bool redirect = true)
    {
        try
        {
            var categoryName = etCatName.Text;
            var categoryKeyFilter = etCatKeyFilter.Text;

            if (string.IsNullOrEmpty(categoryName))
            {
                DialogHelper.ShowToastMessage(_activity, Resource.String.toast_incident_cat_name_is_empty, ToastLength.Short);
                return false;
            }
            if (string.IsNullOrEmpty(categoryKeyFilter))
            {
                DialogHelper.ShowToastMessage(_activity, Resource.String.toast_incidnet_cat_key_filter_is_empty,
                    ToastLength.Short);
                return false;
            }

            bool createNew = false;
            // A category with Id zero or below counts as unsaved: a new object replaces it and the
            // analytics event is reported as a creation.
            if (incidentCategoryToEdit == null || incidentCategoryToEdit.Id <= 0)
            {
                incidentCategoryToEdit = new IncidentCategory();
                createNew = true;
            }

            var allCategories = _incidentCategoryStore.GetAll();
            // The Id comparison skips the category being edited, so keeping its own name passes.
            // Example: editing Id 5 with a key filter already used by Id 7 passes this check but
            // fails the next one with the key-filter-occupied toast.
            if (allCategories.Any(c => c.Id != incidentCategoryToEdit.Id && c.Name == categoryName))
            {
                DialogHelper.ShowToastMessage(_activity, Resource.String.toast_incidnet_cat_name_is_occupied, ToastLength.Short);
                return false;
            }
            if (allCategories.Any(c => c.Id != incidentCategoryToEdit.Id && c.KeyFiletr == categoryKeyFilter))
            {
                DialogHelper.ShowToastMessage(_activity, Resource.String.toast_incidnet_cat_key_filter_is_occupied, ToastLength.Short);
                return false;
            }

            incidentCategoryToEdit.Name = categoryName;
            incidentCategoryToEdit.KeyFiletr = categoryKeyFilter;
            incidentCategoryToEdit.Color = selectedColor;
            // Only here is the form written to the store; every check above can still reject the
            // input.
            _incidentCategoryStore.Set(incidentCategoryToEdit);

            var metadata = $"CatName: {incidentCategoryToEdit.Name} " +
                $"CatKey: {incidentCategoryToEdit.KeyFiletr} " +
                $"CatColor: {incidentCategoryToEdit.Color}";
            var eventName = createNew ? "EventCreateNewIncidenCategory" : "EventEditIncidenCategory";
            _analytics.TrackEvent(eventName, "AppMetadata", metadata, LogPriority.Info);

            if (redirect)
            {
                // Leaves the form after saving; the test path passes false to stay on this screen.
                _activity.OnBackPressed();
            }

            return true;
        }
        catch (Exception ex)
        {
            _analytics.TrackException(ex);
            throw;
        }
    }

    /// <summary>
    /// Keys and values of the colour list are copied into parallel arrays, so the adapter row at
    /// index args.Which maps to colors[args.Which]. Picking only updates selectedColor and the
    /// button; nothing is stored until the category is saved.
    /// </summary>
    private void ShowColorPicker()
    {
        var colorList = IncidentCategoryHelper.GetColorList(RequireContext());
        var colorNames = colorList.Keys.ToArray();
        var colors = colorList.Values.ToArray();

        var adapter = new ColorPickerAdapter(RequireContext(), colorNames, colors);
        new MaterialAlertDialogBuilder(RequireContext())
            .SetTitle(Resource.String.choose_your_color)
            .SetAdapter(adapter, (sender, args) =>
            {
                selectedColor = colors[args.Which];
                bPickColor.SetBackgroundColor(new Color(selectedColor));
            })
            .Show();
    }

    /// <summary>
    /// Builds a test SMS text from the current key filter, two resource strings, a UTC timestamp
    /// and a new GUID, then passes it to the deduplication helper with the value 3000. If allowed,
    /// it saves the category without navigating back and asks the active alarm service to open the
    /// alert screen with the fixed phone number and that text. Exceptions are tracked and rethrown.
    /// </summary>
    private async Task MakeAlertTest()
    {
        try
        {
            var keyFilter = etCatKeyFilter.Text;

            var resources = Guard.GetRequiredValueOfType<Resources>(Resources, nameof(Resources));
            var phoneNumber = "555 010 123";
            // The new GUID makes each test message text differ from every earlier one.
            var alertText = $"{DateTimeOffset.UtcNow.ToString(@"d.M.yyyy HH:mm")} - {resources.GetString(Resource.String.alert_test_sms_heading)} {keyFilter} {resources.GetString(Resource.String.alert_test_sms_message)} " +
                $"TestId: {Guid.NewGuid()}";

            var skipAlert = !_alertDeduplicationHelper.ShouldTriggerAlert(
                                phoneNumber,
                                alertText,
                                "SmsNotificationListener",
                                3000);
            // When the helper refuses, the test ends with only an analytics note and no toast.
            if (skipAlert)
            {
                _analytics.PublishInfo("EditIncidentCategoryFragment - new alert detected but skipped.");
                return;
            }

            if (string.IsNullOrEmpty(keyFilter))
            {
                DialogHelper.ShowToastMessage(_activity, Resource.String.toast_incidnet_cat_key_filter_is_empty, ToastLength.Short);
                return;
            }

            // Saving first means the store holds the key filter that the test text contains; a
            // rejected save ends the test, with its toast already shown.
            if (!SaveIncidentCategory(false))
            {
                return;
            }

            await _activeAlarmService!.TryToOpenAlertActivityWithRetryAsync(
                RequireContext(),
                nameof(EditIncidentCategoryFragment),
                phoneNumber: phoneNumber,
                alertMessage: alertText);

            bTestCategoryAlert.Enabled = true;
            DialogHelper.ShowToastMessage(_activity, Resource.String.message_saved, ToastLength.Short);
        }
        catch (Exception ex)
        {
            _analytics.TrackException(ex);
            throw;
        }
    }
}
