/*
 * Shows a dialog where the user edits a unit name and an e-mail, both loaded from and saved to a
 * preference store, plus a "don't remind again" checkbox whose state is saved as soon as it
 * changes. OnCreateView gets the preference and analytics services from the app container, fills
 * the views and wires the handlers. Saving, either button or cancelling the dialog all go through
 * ReportCompletion, which posts an empty result under CompletionRequestKey at most once per
 * instance.
 */
using System.Runtime.Versioning;
using Firebrigade.Core;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.App.Android;
using Microsoft.Extensions.DependencyInjection;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace FirebrigadeSMS.App.Android.Fragments
{
    [SupportedOSPlatform("android28.0")]
    public class BaseUnitInfoPickerFragment : DialogFragment {
        /// <summary>
        /// Listeners on the parent fragment manager get an empty Bundle under this key, so it
        /// signals only that the dialog finished.
        /// </summary>
        public const string CompletionRequestKey = "base_unit_info_picker_completed";
        private IPreferenceStore _preferences;
        private IAnalytics _analytics;
        /// <summary>
        /// Lets any mix of the button handlers and OnCancel post the result only once.
        /// </summary>
        private bool _completionReported;

        public override global::Android.Views.View? OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState){
            var dialog = Guard.GetRequiredValueOfType<global::Android.App.Dialog>(Dialog, "Dialog");
            var window = Guard.GetRequiredValueOfType<global::Android.Views.Window>(dialog.Window, "dialog.Window");
            // The title feature has to be requested before the dialog's content is added, so this
            // comes before the view is inflated and returned.
            window.RequestFeature(WindowFeatures.NoTitle);

            var view = Guard.GetRequiredValueOfType<global::Android.Views.View>(inflater.Inflate(Resource.Layout.fragment_base_unit_info_picker, container, false), "inflater.Inflate(Resource.Layout.fragment_base_unit_info_picker, container, false)");
            // The fields are set only here, so the handlers below rely on OnCreateView having run.
            var serviceProvider = App.ContainerScope.ServiceProvider;
            _preferences = serviceProvider.GetRequiredService<IPreferenceStore>();
            _analytics = serviceProvider.GetRequiredService<IAnalytics>();
            
            // Get all views by ID.
            var etUnitName       = view.FindRequiredViewById<EditText>(Resource.Id.et_unit_name, "Resource.Id.et_unit_name");
            var etUserEmail      = view.FindRequiredViewById<EditText>(Resource.Id.et_client_email, "Resource.Id.et_client_email");
            var cbDontRemindAgain= view.FindRequiredViewById<CheckBox>(Resource.Id.cb_dont_remind_again, "Resource.Id.cb_dont_remind_again");
            var btnPokracovat    = view.FindRequiredViewById<Button>(Resource.Id.b_ok, "Resource.Id.b_ok");
            var btnZrusit        = view.FindRequiredViewById<Button>(Resource.Id.b_cancel, "Resource.Id.b_cancel");

            // Set unit name and e-mail from prefs.
            etUnitName.Text = _preferences.GetValue("PrefsClientBaseUnit", string.Empty);
            etUserEmail.Text = _preferences.GetValue("client_email", string.Empty);
            // Initialize checkbox state from prefs.
            cbDontRemindAgain.Checked = _preferences.GetValue("PrefsDontRemindAgainUnitDialog", false);

            // Set listener on checkbox to save its state and log when turned on while fields are incomplete.
            cbDontRemindAgain.CheckedChange += (s, e) => {
                // Saved on every toggle, whether the user later presses OK or cancel.
                _preferences.SetValue("PrefsDontRemindAgainUnitDialog", e.IsChecked);
                if (e.IsChecked){
                    // If either field is empty, notify (but do not block saving later).
                    if (string.IsNullOrEmpty(etUnitName.Text) || string.IsNullOrEmpty(etUserEmail.Text)){
                        // This only logs, so the box stays checked and saving is not blocked.
                        _analytics.PublishInfo("Turn off remainder for base unit info.");
                    }
                }
            };
            
            // "Pokračovat" button: Save values and dismiss.
            btnPokracovat.Click += (a, b) => {
                // A null Text becomes empty, and "  Unit 5 " is saved as "Unit 5".
                var unitName = etUnitName.Text?.Trim() ?? string.Empty;
                var userEmail = etUserEmail.Text?.Trim() ?? string.Empty;

                // Save to preferences
                _preferences.SetValue("PrefsClientBaseUnit", unitName);
                _preferences.SetValue("client_email", userEmail);

                ReportCompletion();
                DismissAllowingStateLoss();
            };
            
            // "Zrušit" button: Cancel dialog.
            btnZrusit.Click += (a, b) => {
                // Nothing typed is saved, but completion is still reported so the parent can go
                // on.
                ReportCompletion();
                DismissAllowingStateLoss();
            };

            return view;
        }

        public override void OnCancel(IDialogInterface? dialog){
            // Runs when the dialog is cancelled rather than closed by a button, and posts the
            // result before the base handling.
            ReportCompletion();
            base.OnCancel(dialog);
        }

        private void ReportCompletion()
        {
            if (_completionReported)
            {
                return;
            }

            _completionReported = true;
            // The result goes to ParentFragmentManager, so the listener has to be registered
            // there.
            ParentFragmentManager.SetFragmentResult(CompletionRequestKey, new Bundle());
        }
    }
}
