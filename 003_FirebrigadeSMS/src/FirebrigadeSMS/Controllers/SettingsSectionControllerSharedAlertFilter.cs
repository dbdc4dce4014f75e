/*
 * Binds the two shared alert filter text fields, a starts-with filter and a contains filter, to
 * stored preferences. InitUIElements must run before the other methods, which use the fields it
 * sets. LoadGlobalAlarmSection fills the fields from preferences, defaulting to empty text.
 * RegisterListeners then stores every later edit under the same keys.
 */
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;

namespace FirebrigadeSMS.App.Android.Controllers;

/// <summary>
/// Controller for Shared Alert Filter (global alarm filter) settings section
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("android28.0")]
public class SettingsSectionControllerSharedAlertFilter : BaseSettingsSectionController
{
    private readonly View _root;
    private readonly Fragment _fragment;

    private EditText etGlobalFilterStartWith;
    private EditText etGlobalFilterContains;

    /// <summary>
    /// A null root or fragment throws ArgumentNullException before the base Init runs.
    /// </summary>
    public SettingsSectionControllerSharedAlertFilter(View root, Fragment fragment)
    {
        _root = root ?? throw new ArgumentNullException(nameof(root));
        _fragment = fragment ?? throw new ArgumentNullException(nameof(fragment));

        Init();
    }

    public override void InitUIElements()
    {
        etGlobalFilterStartWith ??= _root.FindRequiredViewById<EditText>(Resource.Id.et_global_start_with_filter);
        etGlobalFilterContains ??= _root.FindRequiredViewById<EditText>(Resource.Id.et_global_contains_filter);
    }

    public override void LoadDataForSection()
    {
        LoadGlobalAlarmSection();
    }

    public override void RegisterListeners()
    {
        // Returns early when the base reports listeners as registered, so each edit is saved once
        // rather than by duplicate handlers.
        if (ListenersRegistered) return;

        // Each change saves the field's whole current text, so the stored filter follows the
        // field. Clearing the field stores an empty string.
        etGlobalFilterStartWith.AfterTextChanged += (v, args) =>
        {
            var text = Guard.GetRequiredValueOfType<IEditable>(args.Editable);
            _preferences.SetValue("global_filter_start_with", text.ToString());
        };

        etGlobalFilterContains.AfterTextChanged += (v, args) =>
        {
            var text = Guard.GetRequiredValueOfType<IEditable>(args.Editable);
            _preferences.SetValue("global_filter_contains", text.ToString());
        };
    }

    private void LoadGlobalAlarmSection()
    {
        var globalFilterStartWith = _preferences.GetValue<string>("global_filter_start_with", string.Empty);
        var globalFilterContains = _preferences.GetValue<string>("global_filter_contains", string.Empty);

        // A missing preference loads as an empty field. If handlers are already attached, this
        // assignment triggers them and saves back the value that was just read.
        etGlobalFilterStartWith.Text = globalFilterStartWith;
        etGlobalFilterStartWith.PostInvalidate();

        etGlobalFilterContains.Text = globalFilterContains;
        etGlobalFilterContains.PostInvalidate();
    }
}
