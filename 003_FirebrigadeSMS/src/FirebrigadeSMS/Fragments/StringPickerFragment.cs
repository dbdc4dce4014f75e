/*
 * Shows a dialog for editing one text value. It displays the attribute's name and description and
 * prefills the box with the original value. On OK it passes the edited text to AfterChange and
 * then closes; Cancel closes without a callback. The required properties must be set when the
 * fragment is created, because OnCreateView reads them.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.Fragments;

[SupportedOSPlatform("android28.0")]
public class StringPickerFragment : DialogFragment
{
    private TextView? tvAttrName;
    private EditText? etAttrValue;
    private TextView? tvAttrDesc;
    private Button? bOk;
    private Button? bCancel;

    public required Action<string> AfterChange { get; set; }
    public required string PickerAttrName { get; set; }
    public required string PickerAttrDesc { get; set; }
    public required string AttributeOriginalValue { get; set; }

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        var dialog = Dialog.GuardAgainstNull();
        var window = dialog.Window.GuardAgainstNull();
        // Removes the dialog's title bar so only the inflated layout is shown.
        window.RequestFeature(WindowFeatures.NoTitle);

        var view = inflater.Inflate(Resource.Layout.fragment_string_picker, container, false)
            .GuardAgainstNull(nameof(inflater) + ".Inflate(Resource.Layout.fragment_string_picker, container, false)");

        tvAttrName = view.FindRequiredViewById<TextView>(Resource.Id.tv_string_picker_attr_name);
        tvAttrDesc = view.FindRequiredViewById<TextView>(Resource.Id.tv_string_picker_attr_desc);
        etAttrValue = view.FindRequiredViewById<EditText>(Resource.Id.et_string_picker_value);
        bOk = view.FindRequiredViewById<Button>(Resource.Id.b_ok);
        bCancel = view.FindRequiredViewById<Button>(Resource.Id.b_cancel);

        tvAttrName.Text = PickerAttrName;
        tvAttrDesc.Text = PickerAttrDesc;
        etAttrValue.Text = AttributeOriginalValue;

        bOk.Click += (a, b) =>
        {
            // The text is passed exactly as typed, without trimming or checks, and an unchanged
            // value still triggers the callback.
            AfterChange?.Invoke(etAttrValue.Text);
            this.Dismiss();
        };

        bCancel.Click += (a, b) =>
        {
            this.Dismiss();
        };

        return view;
    }
}
