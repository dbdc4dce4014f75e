/*
 * Binds the alert settings screen to stored preferences. Each checkbox and button is looked up
 * under the root view, filled from preference keys with their defaults, and wired so that every
 * change is written straight back to preferences. Checkbox handlers also keep dependent controls
 * consistent: silent mode and sound gate the custom alarm mode toggle and its panel. Most handlers
 * also refresh the app notification and send an analytics event. The value buttons open number or
 * time picker dialogs whose AfterChange callback saves the chosen value and then rebuilds the
 * button text by reading it back from preferences. The constructor resolves its context, activity
 * and notification manager before calling Init.
 */
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.App.Android.Fragments;
using FirebrigadeSMS.Fragments;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android.Controllers;

/// <summary>
/// Settings section controller alert settings
/// </summary>
/// <seealso cref="BaseSettingsSectionController" />
[SupportedOSPlatform("android28.0")]
public class SettingsSectionControllerAlertSettings : BaseSettingsSectionController
{
    /// <summary>
    /// The application notification manager.
    /// </summary>
    private readonly INotificationManager _appNotificationManager;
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
    /// View references that InitUIElements fills in; they stay null until it runs, which is why
    /// later members dereference them with the null-forgiving operator.
    /// </summary>
    private CheckBox? cbCanCloseActiveAlertAfterIncomingCall;
    private CheckBox? cbSilentMode;
    private CheckBox? cbVibration;
    private CheckBox? cbSound;
    private Button? bBaseAlarmModeVolume;
    private CheckBox? cbLightFlash;
    private CheckBox? cbPhoneVolume;
    private CheckBox? cbCustomAlarmModeEnable;
    /// <summary>
    /// Container for the custom alarm mode controls (from, to and volume buttons), shown or hidden
    /// as a whole rather than disabled.
    /// </summary>
    private View? llCustomAlarmModeSettingsView;
    private Button? bCustomAlarmModeFrom;
    private Button? bCustomAlarmModeTo;
    private Button? bCustomAlarmModeVolume;
    private Button? bAlarmAutomaticStop;
    private Button? bAlarmAutomaticScreenClose;

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsSectionControllerAlertSettings"/> class.
    /// </summary>
    /// <param name="root">The root.</param>
    /// <param name="fragment">The fragment.</param>
    public SettingsSectionControllerAlertSettings(View root, AndroidX.Fragment.App.Fragment fragment)
    {
        // Both arguments are checked first because the context, the activity and every later view
        // lookup depend on them.
        ArgumentNullException.ThrowIfNull(root);
        ArgumentNullException.ThrowIfNull(fragment);

        this._root = root;
        this._fragment = fragment;
        // The result is stored as a non-nullable Context and FragmentActivity, so later members
        // use _context and _activity without null checks.
        this._context = Guard.GetRequiredValueOfType<Context>(this._root.Context, nameof(this._root.Context));
        this._activity =
            Guard.GetRequiredValueOfType<AndroidX.Fragment.App.FragmentActivity>(this._fragment.Activity, nameof(this._fragment.Activity));

        // The container scope is dereferenced with the null-forgiving operator, so it has to exist
        // before this controller is built; GetRequiredService throws if INotificationManager is
        // not registered.
        var services = App.ContainerScope!.ServiceProvider;
        this._appNotificationManager = services.GetRequiredService<INotificationManager>();

        // Init is called only after every readonly field is set, so whatever it reaches in the
        // overrides below already sees _root, _context, _activity and the notification manager.
        this.Init();
    }

    /// <summary>
    /// Initializes the user interface elements.
    /// </summary>
    public override void InitUIElements()
    {
        // The ??= assignments look each view up only once, so calling InitUIElements again keeps
        // the existing references.
        this.cbCanCloseActiveAlertAfterIncomingCall ??=
            this._root.FindRequiredViewById<CheckBox>(Resource.Id.cb_settings_can_close_active_alert_after_call);
        this.cbSilentMode ??= this._root.FindRequiredViewById<CheckBox>(Resource.Id.cb_silent_mode_enabled);
        this.cbVibration ??= this._root.FindRequiredViewById<CheckBox>(Resource.Id.cb_vibration_enabled);
        this.cbSound ??= this._root.FindRequiredViewById<CheckBox>(Resource.Id.cb_sound_enabled);
        this.bBaseAlarmModeVolume ??= this._root.FindRequiredViewById<Button>(Resource.Id.b_settings_base_alarm_mode_volume);
        this.cbLightFlash ??= this._root.FindRequiredViewById<CheckBox>(Resource.Id.cb_light_enabled);
        this.cbPhoneVolume ??= this._root.FindRequiredViewById<CheckBox>(Resource.Id.cb_phone_volume);
        this.cbCustomAlarmModeEnable ??= this._root.FindRequiredViewById<CheckBox>(Resource.Id.cb_settings_custom_alarm_mode);
        this.llCustomAlarmModeSettingsView ??= this._root.FindRequiredViewById<View>(Resource.Id.ll_settings_custom_alarm_mode_view);
        this.bCustomAlarmModeFrom ??= this._root.FindRequiredViewById<Button>(Resource.Id.b_settings_custom_alarm_mode_from);
        this.bCustomAlarmModeTo ??= this._root.FindRequiredViewById<Button>(Resource.Id.b_settings_custom_alarm_mode_to);
        this.bCustomAlarmModeVolume ??= this._root.FindRequiredViewById<Button>(Resource.Id.b_settings_custom_alarm_mode_volume);
        this.bAlarmAutomaticStop ??= this._root.FindRequiredViewById<Button>(Resource.Id.b_settings_alarm_stop);
        this.bAlarmAutomaticScreenClose ??= this._root.FindRequiredViewById<Button>(Resource.Id.b_settings_alarm_auto_close);
    }

    /// <summary>
    /// Loads the data for section.
    /// </summary>
    public override void LoadDataForSection()
    {
        // Each read supplies its own default, so with nothing stored, vibration, sound and light
        // flash show as on and the remaining toggles as off.
        var silentMode = this._preferences.GetValue("silent_mode", false);
        var vibration = this._preferences.GetValue("vibrations", true);
        var sounds = this._preferences.GetValue("sounds", true);
        var usePhoneVolume = this._preferences.GetValue("use_phone_volume", false);
        var useLightFlash = this._preferences.GetValue("lightFlash", true);
        var customAlarmModeActive = this._preferences.GetValue("customAlarmMode", false);
        var canCloseActiveAlertAfterIncomingCall =
            this._preferences.GetValue("PrefsCanCloseActiveAlertAfterIncomingCallReaction", false);

        // If change listeners are already attached, assigning Checked raises CheckedChange
        // whenever the value differs, which runs the matching handler and its preference write.
        this.cbCanCloseActiveAlertAfterIncomingCall!.Checked = canCloseActiveAlertAfterIncomingCall;
        this.cbSilentMode!.Checked = silentMode;
        this.cbVibration!.Checked = vibration;
        this.cbSound!.Checked = sounds;
        this.cbPhoneVolume!.Checked = usePhoneVolume;
        this.cbLightFlash!.Checked = useLightFlash;
        this.cbCustomAlarmModeEnable!.Checked = customAlarmModeActive;

        this.llCustomAlarmModeSettingsView!.Visibility = customAlarmModeActive ? ViewStates.Visible : ViewStates.Gone;

        // Button captions are built from preferences rather than from the checkboxes, each through
        // its own Update method that reads the stored value or its default.
        this.UpdateBaseAlarmModeVolumeButton();
        this.UpdateCustomAlarmModeTimeFromButton();
        this.UpdateCustomAlarmModeTimeToButton();
        this.UpdateCustomAlarmModeVolumeButton();
        this.UpdateAlarmStopButton();
        this.UpdateAlarmScreenAutoClose();
    }

    /// <summary>
    /// Registers the listeners.
    /// </summary>
    public override void RegisterListeners()
    {
        // Skipping when listeners are already registered keeps each += from attaching a second
        // handler, which would make every change save, notify and track twice.
        if (this.ListenersRegistered) return;

        this.cbCanCloseActiveAlertAfterIncomingCall!.CheckedChange += (v, arg) =>
        {
            var isChecked = arg.IsChecked;
            // The preference is written before any consent step, so a checked box is stored as
            // true even while the dialog is still open.
            this._preferences.SetValue("PrefsCanCloseActiveAlertAfterIncomingCallReaction", isChecked);

            // No dialog is shown when the box is cleared, or when the accessibility service is
            // already enabled for the activity.
            if (!isChecked || PermissionHelper.IsAccessibilityServiceEnabled(this._activity)) return;

            // Local function used as the dialog's positive action; any exception from the
            // permission request is caught and reported to the user as a declined-consent toast.
            void PromptConsent()
            {
                var ctx = Guard.GetRequiredValueOfType<Context>(this._context, nameof(this._context));
                try
                {
                    PermissionHelper.RequestCallCheckerPermissionIfNeedIt(this._activity, ctx);
                }
                catch
                {
                    DialogHelper.ShowToastMessage(ctx, Resource.String.call_checker_consent_declined, ToastLength.Short);
                }
            }

            // Declining unchecks the box, which fires this handler again with false; the
            // preference is rewritten as false, and the early return skips a second dialog.
            DialogHelper.ShowYesNoDialog(
                this._activity,
                Resource.String.call_checker_consent_title,
                Resource.String.call_checker_consent_message,
                Resource.String.call_checker_consent_enable,
                Resource.String.call_checker_consent_decline,
                onPositiveAction: PromptConsent,
                onNegativeAction: () => this.cbCanCloseActiveAlertAfterIncomingCall!.Checked = false);
        };
        // Silent mode disables the vibration, sound, light, phone volume and custom mode toggles
        // while on and re-enables them when off; their checked values and stored preferences are
        // left unchanged.
        this.cbSilentMode!.CheckedChange += (v, arg) =>
        {
            var isChecked = arg.IsChecked;
            this._preferences.SetValue("silent_mode", isChecked);
            this.cbVibration!.Enabled = !isChecked;
            this.cbSound!.Enabled = !isChecked;
            this.cbLightFlash!.Enabled = !isChecked;
            this.cbPhoneVolume!.Enabled = !isChecked;
            this.cbCustomAlarmModeEnable!.Enabled = !isChecked;
            // The panel is visible only when custom mode is checked and silent mode is off; for
            // example, turning silent mode off with custom mode checked shows the panel again.
            this.llCustomAlarmModeSettingsView!.Visibility =
                this.cbCustomAlarmModeEnable.Checked && !isChecked ? ViewStates.Visible : ViewStates.Gone;
            this._appNotificationManager.ShowAppNotification();
            var eventName = isChecked ? "EventTurnOnSilentMode" : "EventTurnOffSilentMode";
            this._analytics.TrackEvent(eventName, TrackEventType.AppMetadata);
        };
        this.cbVibration!.CheckedChange += (v, arg) =>
        {
            var isChecked = arg.IsChecked;
            this._preferences.SetValue("vibrations", isChecked);
            this._appNotificationManager.ShowAppNotification();
            var eventName = isChecked ? "EventTurnOnVibrations" : "EventTurnOffVibrations";
            this._analytics.TrackEvent(eventName, TrackEventType.AppMetadata);
        };
        // Sound gates custom alarm mode the same way: with sound off the custom toggle is disabled
        // and its panel hidden, even if custom mode is stored as on.
        this.cbSound!.CheckedChange += (v, arg) =>
        {
            var isChecked = arg.IsChecked;
            this._preferences.SetValue("sounds", isChecked);
            this.cbCustomAlarmModeEnable!.Enabled = isChecked;
            this.llCustomAlarmModeSettingsView!.Visibility = this.cbCustomAlarmModeEnable.Checked && isChecked
                ? ViewStates.Visible
                : ViewStates.Gone;
            this._appNotificationManager.ShowAppNotification();
            var eventName = isChecked ? "EventTurnOnSound" : "EventTurnOffSound";
            this._analytics.TrackEvent(eventName, TrackEventType.AppMetadata);
        };
        // Light flash and phone volume changes are saved and tracked, but unlike the other toggles
        // they do not refresh the app notification.
        this.cbLightFlash!.CheckedChange += (v, arg) =>
        {
            var isChecked = arg.IsChecked;
            this._preferences.SetValue("lightFlash", isChecked);
            var eventName = isChecked ? "EventTurnOnFlash" : "EventTurnOffFlash";
            this._analytics.TrackEvent(eventName, TrackEventType.AppMetadata);
        };
        this.cbPhoneVolume!.CheckedChange += (v, arg) =>
        {
            var isChecked = arg.IsChecked;
            this._preferences.SetValue("use_phone_volume", isChecked);
            var eventName = isChecked ? "EventTurnOnPhoneSoundeValue" : "EventTurnOffPhoneSoundeValue";
            this._analytics.TrackEvent(eventName, TrackEventType.AppMetadata);
        };
        // Here panel visibility follows the custom mode value alone, without looking at silent
        // mode or sound.
        this.cbCustomAlarmModeEnable!.CheckedChange += (v, arg) =>
        {
            var isChecked = arg.IsChecked;
            this._preferences.SetValue("customAlarmMode", isChecked);
            this.llCustomAlarmModeSettingsView!.Visibility = isChecked ? ViewStates.Visible : ViewStates.Gone;
            this._appNotificationManager.ShowAppNotification();
            var eventName = isChecked ? "EventTurnOnCustomAlarmMode" : "EventTurnOffCustomAlarmMode";
            this._analytics.TrackEvent(eventName, TrackEventType.AppMetadata);
        };
        // Each value button only opens its picker; the pickers' AfterChange callbacks, not these
        // handlers, persist the result.
        this.bBaseAlarmModeVolume!.Click += (a, b) => { this.OpenBaseAlarmModeSetVolumeModal(); };
        this.bCustomAlarmModeFrom!.Click += (a, b) => { this.OpenCustomAlarmModeFromTimeModal(); };
        this.bCustomAlarmModeTo!.Click += (a, b) => { this.OpenCustomAlarmModeToTimeModal(); };
        this.bCustomAlarmModeVolume!.Click += (a, b) => { this.OpenCustomAlarmModeSetVolumeModal(); };
        this.bAlarmAutomaticStop!.Click += (a, b) => { this.AlarmStopNumberPicker(); };
        this.bAlarmAutomaticScreenClose!.Click += (a, b) => { this.AlarmScreenAutoCloseNumberPicker(); };
    }

    /// <summary>
    /// Percentage picker for the base volume, capped at 100 and opened at the stored value. When
    /// AfterChange receives 70, it stores 70 under baseAlarmModeVolume, and the button is rebuilt
    /// as 70 followed by the percentage unit string.
    /// </summary>
    private void OpenBaseAlarmModeSetVolumeModal()
    {
        try
        {
            var numberPickerFragment = new NumberPickerFragment
            {
                UnitDescription = this._context.GetString(Resource.String.alert_settings_unit_percentage),
                AfterChange = val =>
                {
                    this.SetBaseAlarmModeVolume(val);
                    this.UpdateBaseAlarmModeVolumeButton();
                }
            };

            numberPickerFragment.SetMaxValue(100);
            numberPickerFragment.SetInitVal(this.GetBaseAlarmModeVolume());

            // The same fragment manager tag is used by every number picker in this class.
            numberPickerFragment.Show(this._activity.SupportFragmentManager, "NumberPicker");
        }
        catch (Exception e)
        {
            // The exception is reported to analytics and then rethrown with a bare throw, so
            // callers still get the original stack trace.
            this._analytics.TrackException(e);
            throw;
        }
    }

    private void SetBaseAlarmModeVolume(int percentage)
    {
        this._preferences.SetValue("baseAlarmModeVolume", percentage);
    }

    private void UpdateBaseAlarmModeVolumeButton()
    {
        var baseAlarmModeVolume = this.GetBaseAlarmModeVolume();
        // The caption uses the stored value, or AlarmHelper.BaseAlarmModeVolume when nothing is
        // stored, which is the same value the picker opens with.
        this.bBaseAlarmModeVolume!.Text = $"{baseAlarmModeVolume} {this._context.GetString(Resource.String.alert_settings_unit_percentage)}";
    }

    private int GetBaseAlarmModeVolume()
    {
        return this._preferences.GetValue("baseAlarmModeVolume", AlarmHelper.BaseAlarmModeVolume);
    }

    /// <summary>
    /// Opens the time picker for the start of the custom alarm window, initialised from the stored
    /// start time or its default.
    /// </summary>
    private void OpenCustomAlarmModeFromTimeModal()
    {
        try
        {
            var timePickerFragment = new TimePickerFragment
            {
                CurrentContext = this._context,
                PickerDescription = this._context.GetString(Resource.String.alert_settings_custom_alarm_mode_from),
                AfterChange = time =>
                {
                    this.SetCustomAlarmModeFromTime(time);
                    this.UpdateCustomAlarmModeTimeFromButton();
                }
            };

            (var initHour, var initMinutes) = AlarmModeHelper.ParseTimeString(this._context,
                this.GetCustomAlarmModeFromTimeValue());
            // The stored time string is turned into hour and minutes by
            // AlarmModeHelper.ParseTimeString before it reaches the picker, so whatever
            // AfterChange stored must be readable by that helper.
            timePickerFragment.SetInitTime(initHour, initMinutes);

            timePickerFragment.Show(this._activity.SupportFragmentManager, "TimePicker");
        }
        catch (Exception e)
        {
            this._analytics.TrackException(e);
            throw;
        }
    }

    /// <summary>
    /// Stores the picker's time string unchanged under customAlarmModeFrom; the same string is
    /// shown on the button and parsed again when the picker reopens.
    /// </summary>
    private void SetCustomAlarmModeFromTime(string time)
    {
        this._preferences.SetValue("customAlarmModeFrom", time);
    }

    private void UpdateCustomAlarmModeTimeFromButton()
    {
        this.bCustomAlarmModeFrom!.Text =
            this._context.GetString(Resource.String.alert_settings_custom_alarm_mode_from_short) + " " +
            this.GetCustomAlarmModeFromTimeValue();
    }

    /// <summary>
    /// The default start time is computed from the context on each call and is used only when no
    /// value is stored.
    /// </summary>
    private string GetCustomAlarmModeFromTimeValue()
    {
        var defaultFromTime = AlarmModeHelper.GetCustomAlarmModeDefaultFromTime(this._context);

        return this.GetCustomAlarmModeTime("customAlarmModeFrom", defaultFromTime);
    }

    /// <summary>
    /// Shared reader for both ends of the window; type is the preference key.
    /// </summary>
    private string GetCustomAlarmModeTime(string type, string defaultValue)
    {
        return this._preferences.GetValue(type, defaultValue);
    }

    /// <summary>
    /// Mirrors the start-time picker for the end of the window, using the customAlarmModeTo key and
    /// its own default.
    /// </summary>
    private void OpenCustomAlarmModeToTimeModal()
    {
        try
        {
            var timePickerFragment = new TimePickerFragment
            {
                CurrentContext = this._context,
                PickerDescription = this._context.GetString(Resource.String.alert_settings_custom_alarm_mode_to),
                AfterChange = time =>
                {
                    this.SetCustomAlarmModeToTime(time);
                    this.UpdateCustomAlarmModeTimeToButton();
                }
            };

            (var initHour, var initMinutes) = AlarmModeHelper.ParseTimeString(this._context,
                this.GetCustomAlarmModeToTimeValue());
            timePickerFragment.SetInitTime(initHour, initMinutes);

            timePickerFragment.Show(this._activity.SupportFragmentManager, "TimePicker");
        }
        catch (Exception e)
        {
            this._analytics.TrackException(e);
            throw;
        }
    }

    private void SetCustomAlarmModeToTime(string time)
    {
        this._preferences.SetValue("customAlarmModeTo", time);
    }

    private void UpdateCustomAlarmModeTimeToButton()
    {
        this.bCustomAlarmModeTo!.Text =
            this._context.GetString(Resource.String.alert_settings_custom_alarm_mode_to_short) + " " +
            this.GetCustomAlarmModeToTimeValue();
    }

    private string GetCustomAlarmModeToTimeValue()
    {
        var defaultToTime = AlarmModeHelper.GetCustomAlarmModeDefaultToTime(this._context);

        return this.GetCustomAlarmModeTime("customAlarmModeTo", defaultToTime);
    }

    /// <summary>
    /// Same percentage picker as the base volume, but stored under customAlarmModeVolume with
    /// AlarmHelper.CustomAlarmModeVolume as the default.
    /// </summary>
    private void OpenCustomAlarmModeSetVolumeModal()
    {
        try
        {
            var numberPickerFragment = new NumberPickerFragment
            {
                UnitDescription = this._context.GetString(Resource.String.alert_settings_unit_percentage),
                AfterChange = val =>
                {
                    this.SetCustomAlarmModeVolume(val);
                    this.UpdateCustomAlarmModeVolumeButton();
                }
            };

            numberPickerFragment.SetMaxValue(100);
            numberPickerFragment.SetInitVal(this.GetCustomAlarmModeVolume());

            numberPickerFragment.Show(this._activity.SupportFragmentManager, "NumberPicker");
        }
        catch (Exception e)
        {
            this._analytics.TrackException(e);
            throw;
        }
    }

    private void SetCustomAlarmModeVolume(int percentage)
    {
        this._preferences.SetValue("customAlarmModeVolume", percentage);
    }

    private void UpdateCustomAlarmModeVolumeButton()
    {
        var customAlarmModeVolume = this.GetCustomAlarmModeVolume();

        this.bCustomAlarmModeVolume!.Text =
            $"{customAlarmModeVolume} {this._context.GetString(Resource.String.alert_settings_unit_percentage)}";
    }

    private int GetCustomAlarmModeVolume()
    {
        return this._preferences.GetValue("customAlarmModeVolume", AlarmHelper.CustomAlarmModeVolume);
    }

    /// <summary>
    /// Minutes picker for stopping the alarm automatically; it sets a minimum of 1 and no maximum.
    /// </summary>
    private void AlarmStopNumberPicker()
    {
        try
        {
            var numberPickerFragment = new NumberPickerFragment
            {
                UnitDescription = this._context.GetString(Resource.String.alert_settings_unit_minutes),
                AfterChange = val =>
                {
                    this.SetAlarmStop(val);
                    this.UpdateAlarmStopButton();
                }
            };

            numberPickerFragment.SetMinValue(1);
            numberPickerFragment.SetInitVal(this.GetAlarmStop());

            numberPickerFragment.Show(this._activity.SupportFragmentManager, "NumberPicker");
        }
        catch (Exception e)
        {
            this._analytics.TrackException(e);
            throw;
        }
    }

    private void SetAlarmStop(int minutes)
    {
        this._preferences.SetValue("alarm_stop", minutes);
    }

    /// <summary>
    /// A stored 0 is shown as the "never" text instead of a minute count; that value comes from
    /// preferences or AlarmHelper.DefaultAlarmStopTime rather than from this picker, whose minimum
    /// is 1.
    /// </summary>
    private void UpdateAlarmStopButton()
    {
        var alarmStop = this.GetAlarmStop();

        this.bAlarmAutomaticStop!.Text = alarmStop == 0
            ? this._context.GetString(Resource.String.alert_settings_alarm_stop_never)
            : $"{alarmStop} {this._context.GetString(Resource.String.alert_settings_unit_minutes)}";
    }

    private int GetAlarmStop()
    {
        return this._preferences.GetValue("alarm_stop", AlarmHelper.DefaultAlarmStopTime);
    }

    /// <summary>
    /// Same pattern for the alert screen auto-close delay, stored under PrefsAlertScreenAutoClose.
    /// </summary>
    private void AlarmScreenAutoCloseNumberPicker()
    {
        try
        {
            var numberPickerFragment = new NumberPickerFragment
            {
                UnitDescription = this._context.GetString(Resource.String.alert_settings_unit_minutes),
                AfterChange = val =>
                {
                    this.SetAlarmScreenAutoClose(val);
                    this.UpdateAlarmScreenAutoClose();
                }
            };

            numberPickerFragment.SetMinValue(1);
            numberPickerFragment.SetInitVal(this.GetAlarmScreenAutoClose());

            numberPickerFragment.Show(this._activity.SupportFragmentManager, "NumberPicker");
        }
        catch (Exception e)
        {
            this._analytics.TrackException(e);
            throw;
        }
    }

    private void SetAlarmScreenAutoClose(int minutes)
    {
        this._preferences.SetValue("PrefsAlertScreenAutoClose", minutes);
    }

    private void UpdateAlarmScreenAutoClose()
    {
        var alarmScreenAutoClose = this.GetAlarmScreenAutoClose();

        // As with alarm stop, 0 reads as never; a stored 15 reads as 15 followed by the minutes
        // unit string.
        this.bAlarmAutomaticScreenClose!.Text = alarmScreenAutoClose == 0
            ? this._context.GetString(Resource.String.alert_settings_alarm_screen_auto_close_never)
            : $"{alarmScreenAutoClose} {this._context.GetString(Resource.String.alert_settings_unit_minutes)}";
    }

    private int GetAlarmScreenAutoClose()
    {
        return this._preferences.GetValue("PrefsAlertScreenAutoClose", AlarmHelper.DefaultAlarmScreenAutoCloseTime);
    }
}
