/*
 * Handles the two alert filter settings, a "starts with" text and a "contains" text, each shown as
 * a button and stored in preferences. Clicking a button opens a StringPickerFragment that starts
 * from the stored value. Its AfterChange callback saves the new value, refreshes the button label
 * and, for a non-empty value, sends an analytics event. An empty stored value shows a placeholder
 * string instead of blank text.
 */
using Android.Content;
using static Firebrigade.Core.Helpers.Guard;
using static Firebrigade.Core.Extensions.GuardExtensions;
using Android.Runtime;
using AndroidX.Fragment.App;
using FirebrigadeSMS.App.Android.Controllers;
using Android.Views;
using FirebrigadeSMS.Fragments;
using Android.Widget;

namespace FirebrigadeSMS.Controllers;

[SupportedOSPlatform("android28.0")]
public class SettingsSectionControllerGeneralAlertFilter : 
    BaseSettingsSectionController

{
    private readonly View _root;
    private readonly Fragment _fragment;
    private readonly Context _context;

    private readonly FragmentActivity _activity;

    private Button bAlarmSetStartFilter;
    private Button bAlarmSetContainsFilter;

    public SettingsSectionControllerGeneralAlertFilter(
        View root,
        Fragment fragment)
    {
        // Both root and fragment must be non-null. Context and Activity are resolved here, so a
        // fragment without an activity fails now rather than at click time.
        _root = root ?? throw new ArgumentNullException(nameof(root));
        _fragment = fragment ?? throw new ArgumentNullException(nameof(fragment));
        _context = _root.Context.GetRequiredValueOfType<Context>($"{nameof(_root)}.{nameof(_root.Context)}");
        _activity = _fragment.Activity.GetRequiredValueOfType<FragmentActivity>($"{nameof(_fragment)}.{nameof(_fragment.Activity)}");

        // Runs after the fields above are set, since the section setup reads _root and _context.
        Init();
    }

    public override void InitUIElements()
    {
        // ??= makes repeat calls reuse the views already found.
        bAlarmSetStartFilter ??= _root.FindRequiredViewById<Button>(Resource.Id.b_alarm_start_filter);
        bAlarmSetContainsFilter ??= _root.FindRequiredViewById<Button>(Resource.Id.b_alarm_contains_filter);
    }

    public override void LoadDataForSection()
    {
        UpdateAlarmStartFilterBtnText();
        UpdateAlarmContainsFilterBtnText();
    }

    public override void RegisterListeners()
    {
        // Prevents a second set of Click handlers when the listeners have already been registered.
        if (ListenersRegistered)
        {
            return;
        }

        bAlarmSetStartFilter.Click += (a, b) => OpenSetAlarmStartFilterModal();
        bAlarmSetContainsFilter.Click += (a, b) => OpenSetAlarmContainsFilterModal();
    }

    private void UpdateAlarmStartFilterBtnText()
    {
        var filter = GetAlarmStartFilter();

        // Empty or missing values fall back to the placeholder text.
        filter = string.IsNullOrEmpty(filter) ? _context.GetString(Resource.String.no_start_filter_placeholder) : filter;

        bAlarmSetStartFilter.Text = filter;
    }

    private string GetAlarmStartFilter()
    {
        // Reads the "alert_filter_start" key, which defaults to an empty string.
        return _preferences.GetValue("alert_filter_start", string.Empty);
    }

    private void UpdateAlarmContainsFilterBtnText()
    {
        var filter = GetAlarmContainsFilter();

        // The contains button also uses the no_start_filter_placeholder text when empty.
        filter = string.IsNullOrEmpty(filter) ?
            _context.GetString(Resource.String.no_start_filter_placeholder) :
            filter;

        bAlarmSetContainsFilter.Text = filter;
    }

    private string GetAlarmContainsFilter()
    {
        // Reads the "alert_filter_contains" key, which defaults to an empty string.
        return _preferences.GetValue("alert_filter_contains", string.Empty);
    }

    private void OpenSetAlarmStartFilterModal()
    {
        var stringPicker = new StringPickerFragment()
        {
            PickerAttrName = _context.GetString(Resource.String.alarm_start_filter_title),
            PickerAttrDesc = _context.GetString(Resource.String.alarm_start_filter_desc),
            AttributeOriginalValue = GetAlarmStartFilter(),
            AfterChange = (val) =>
            {
                SetAlarmStartFilter(val);
            },
        };
        // A new picker is created on every click, starting from the value stored now.
        stringPicker.Show(_activity.SupportFragmentManager, "StringPicker");
    }

    private void SetAlarmStartFilter(string newFilterValue)
    {
        // Saves before refreshing the label, because UpdateAlarmStartFilterBtnText reads the value
        // back from preferences.
        _preferences.SetValue("alert_filter_start", newFilterValue);
        UpdateAlarmStartFilterBtnText();

        // Clearing the filter is saved, but no event is sent for it.
        if (!string.IsNullOrEmpty(newFilterValue))
        {
            _analytics.TrackEvent("SetAppStartFilter", "AppMetadata", newFilterValue);
        }
    }

    private void OpenSetAlarmContainsFilterModal()
    {
        var stringPicker = new StringPickerFragment()
        {
            PickerAttrName = _context.GetString(Resource.String.alarm_contains_filter_title),
            PickerAttrDesc = _context.GetString(Resource.String.alarm_contains_filter_desc),
            AttributeOriginalValue = GetAlarmContainsFilter(),
            AfterChange = (val) =>
            {
                SetAlarmContainsFilter(val);
            },
        };
        stringPicker.Show(_activity.SupportFragmentManager, "StringPicker");
    }

    private void SetAlarmContainsFilter(string newFilterValue)
    {
        // Saves before refreshing the label, because the refresh reads the value back from
        // preferences.
        _preferences.SetValue("alert_filter_contains", newFilterValue);
        UpdateAlarmContainsFilterBtnText();

        if (!string.IsNullOrEmpty(newFilterValue))
        {
            _analytics.TrackEvent("SetAppContainsFilter", "AppMetadata", newFilterValue);
        }
    }

}
