/*
 * Shows a dialog in which the user picks an integer from a range and reports the choice through
 * AfterChange when OK is pressed, while Cancel only closes it. The setters store their value in a
 * field and also update the live picker if the view already exists, so they can be called before
 * or after the dialog is shown. OnCreateView applies the stored range and initial value when the
 * view is built.
 */
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using AndroidX.Fragment.App;
using System;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android.Fragments;

[SupportedOSPlatform("android28.0")]
public class NumberPickerFragment : DialogFragment
{
    /// <summary>
    /// Without setter calls, the picker covers 0 to 60 and starts at 0.
    /// </summary>
    private int _initVal;
    private int maxValue = 60;
    private int minValue = 0;
    private NumberPicker npNumber;
    private TextView tvNpUnitDesc;

    public required Action<int> AfterChange { get; set; }

    public required string UnitDescription { get; set; }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        var dialog = Guard.GetRequiredValueOfType<global::Android.App.Dialog>(Dialog, nameof(Dialog));
        var window = Guard.GetRequiredValueOfType<Window>(dialog.Window, "dialog.Window");

        // The title feature is requested on the dialog's window before the content view is
        // returned, so the dialog shows no title bar.
        window.RequestFeature(WindowFeatures.NoTitle);

        var view = Guard.GetRequiredValueOfType<View>(inflater.Inflate(Resource.Layout.fragment_number_picker, container, false),
            "inflater.Inflate(Resource.Layout.fragment_number_picker, container, false)");

        npNumber = view.FindRequiredViewById<NumberPicker>(Resource.Id.np_number, "Resource.Id.np_number");
        tvNpUnitDesc = view.FindRequiredViewById<TextView>(Resource.Id.tv_np_unit_desc, "Resource.Id.tv_np_unit_desc");

        tvNpUnitDesc.Text = UnitDescription;

        // The range is set before Value, so the initial value is applied within the configured
        // bounds rather than the picker's previous ones.
        npNumber.MinValue = minValue;
        npNumber.MaxValue = maxValue;
        npNumber.Value = _initVal;

        view.FindRequiredViewById<Button>(Resource.Id.b_ok, "Resource.Id.b_ok").Click += (a, b) =>
        {
            // OK passes the picker's current value to the callback before closing.
            AfterChange?.Invoke(npNumber.Value);
            Dismiss();
        };
        view.FindRequiredViewById<Button>(Resource.Id.b_cancel, "Resource.Id.b_cancel").Click += (a, b) =>
        {
            Dismiss();
        };

        return view;
    }

    public void SetInitVal(int val)
    {
        _initVal = val;
        // npNumber stays null until OnCreateView runs; before that only the field changes, and it
        // is applied when the view is created.
        if (npNumber != null)
        {
            npNumber.Value = val;
        }
    }

    public void SetMaxValue(int val)
    {
        maxValue = val;
        if (npNumber != null)
        {
            npNumber.MaxValue = val;
        }
    }

    public void SetMinValue(int val)
    {
        minValue = val;
        if (npNumber != null)
        {
            npNumber.MinValue = val;
        }
    }
}
