/*
 * Shows a dialog with a TimePicker that follows the user's 12 or 24-hour setting. On OK it hands
 * the chosen time to AfterChange as a formatted string. SetInitTime may be called before or after
 * the view exists: it stores the time for OnCreateView and, once the picker is present, also
 * updates it directly. Cancel closes without a callback.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using FirebrigadeSMS.Helpers;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.Fragments;

[SupportedOSPlatform("android28.0")]
public class TimePickerFragment : DialogFragment
{
    /// <summary>
    /// Start time applied when the view is built; it stays 00:00 unless SetInitTime is called.
    /// </summary>
    private int initHour = 0;
    private int initMinute = 0;

    private TimePicker? timePicker;
    private TextView? timePickerTextDesc;
    private Button? bOk;
    private Button? bCancel;

    public required Context CurrentContext { get; set; }
    public required Action<string> AfterChange { get; set; }
    public required string PickerDescription { get; set; }

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        var dialog = Dialog.GuardAgainstNull();
        var window = dialog.Window.GuardAgainstNull();
        window.RequestFeature(WindowFeatures.NoTitle);

        var view = inflater.Inflate(Resource.Layout.fragment_time_picker, container, false)
            .GuardAgainstNull(nameof(inflater) + ".Inflate(Resource.Layout.fragment_time_picker, container, false)");

        timePicker = view.FindRequiredViewById<TimePicker>(Resource.Id.tp_time);
        timePickerTextDesc = view.FindRequiredViewById<TextView>(Resource.Id.tv_timePicker_current_desc);
        bOk = view.FindRequiredViewById<Button>(Resource.Id.b_ok);
        bCancel = view.FindRequiredViewById<Button>(Resource.Id.b_cancel);

        timePicker.SetIs24HourView(Java.Lang.Boolean.ValueOf(AlarmModeHelper.IsUserTimeFormat24Hour(CurrentContext)));
        timePicker.Hour = initHour;
        timePicker.Minute = initMinute;
        timePickerTextDesc.Text = PickerDescription;

        bOk.Click += (a, b) =>
        {
            string time = FormatTime(timePicker.Hour, timePicker.Minute);
            AfterChange?.Invoke(time);
            this.Dismiss();
        };

        bCancel.Click += (a, b) =>
        {
            this.Dismiss();
        };

        return view;
    }

    public void SetInitTime(int hour, int minute)
    {
        this.initHour = hour;
        this.initMinute = minute;

        // Before OnCreateView the picker is null, so only the stored fields change.
        if (timePicker != null)
        {
            timePicker.Hour = hour;
            timePicker.Minute = minute;
        }
    }

    private string FormatTime(int hour, int minute)
    {
        // The date part is never shown; only the hour and minute reach the format strings.
        DateTime dateTime = new DateTime(1, 1, 1, hour, minute, 0);

        if (AlarmModeHelper.IsUserTimeFormat24Hour(CurrentContext))
        {
            // Example: hour 14 and minute 5 give "14:05" here, and in 12-hour mode give "02:05"
            // followed by the current culture's PM designator.
            return dateTime.ToString("HH:mm");
        }

        return dateTime.ToString("hh:mm tt");
    }
}
