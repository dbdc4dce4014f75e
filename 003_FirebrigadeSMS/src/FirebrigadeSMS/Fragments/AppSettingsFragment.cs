/*
 * Builds the app settings screen as a fragment with ten expandable sections, each made by
 * SettingsSectionFactory from a toggle button, an arrow image, a title string and a controller
 * lambda. OnCreateView resolves the host activity, application context and services, and registers
 * the audio picker; OnViewCreated then builds the sections and opens the ones that need attention.
 * The alarm-sound controller shares the picker callback and launcher and has its playback stopped
 * on pause. A missing permission expands the permissions section at once, while a background task
 * checks the app version and expands the updates section on the UI thread if it is out of date.
 */
using System;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using AndroidX.Activity.Result;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using FirebrigadeSMS.Factories;
using Microsoft.Extensions.DependencyInjection;
using Android.Content;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using FirebrigadeSMS.App.Android.Controllers;
using FirebrigadeSMS.Callbacks;
using FirebrigadeSMS.Controllers;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using AndroidX.Fragment.App;
using Android.Views;

namespace FirebrigadeSMS.App.Android.Fragments
{
    /// <summary>
    /// Marks the class as supported from Android API level 28, so platform analysis warns when it
    /// is used from code that targets lower levels.
    /// </summary>
    [SupportedOSPlatform("android28.0")]
    public class AppSettingsFragment : Fragment{
        /// <summary>
        /// Set in OnCreateView and used later to get back onto the UI thread from the background
        /// version check.
        /// </summary>
        private MainActivity? _activity;
        /// <summary>
        /// Holds the application context, not the activity, and is used for the permission check
        /// and the version check, including from a thread-pool thread.
        /// </summary>
        private Context? currentValidContext;
        /// <summary>
        /// Declared non-nullable but only assigned in OnCreateView, so nothing may read it before
        /// that runs.
        /// </summary>
        private IAnalytics _analytics;
        private IAppVersionControlService _appVersionService;
        /// <summary>
        /// Each section field stays null until InitIndividualSections, whose null checks create
        /// every section at most once per fragment instance.
        /// </summary>
        private ExpandableSettingsSectionController? _generalSettingsSection;
        private ExpandableSettingsSectionController? _permissionsSettingsSection;
        private ExpandableSettingsSectionController? _appUpdatesSection;
        private ExpandableSettingsSectionController? _alarmSoundSection;
        private ExpandableSettingsSectionController? _alertSettingsSection;
        private ExpandableSettingsSectionController? _generalAlertFilterSection;
        private ExpandableSettingsSectionController? _sharedAlertFilterSection;
        private ExpandableSettingsSectionController? _locationAlertSection;
        private ExpandableSettingsSectionController? _quickAnswerSection;
        private ExpandableSettingsSectionController? _alertTestSection;
        /// <summary>
        /// The callback and launcher are created in OnCreateView and only become useful once the
        /// alarm-sound section is built and linked to them.
        /// </summary>
        private PickAudioResultCallback? _pickAudioResultCallback;
        private ActivityResultLauncher? _pickAudioLauncher;
        /// <summary>
        /// Kept as a field so OnPause can reach the alarm-sound controller and stop any sound it is
        /// playing.
        /// </summary>
        private SettingsSectionControllerAlarmSound? _settingsSectionControllerAlarmSound;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState){
            _activity = Guard.GetRequiredValueOfType<MainActivity>(Activity, nameof(Activity));
            currentValidContext = Guard.GetRequiredValueOfType<Context>(global::Android.App.Application.Context.ApplicationContext, "Application.Context.ApplicationContext");

            var view = Guard.GetRequiredValueOfType<View>(inflater.Inflate(Resource.Layout.fragment_app_settings, container, false), "inflater.Inflate(Resource.Layout.fragment_app_settings, container, false)");
            // Services come from the app-wide container scope, so this fragment shares its
            // instances with the rest of the app.
            var serviceProvider = App.ContainerScope.ServiceProvider;
            _analytics = serviceProvider.GetRequiredService<IAnalytics>();
            _appVersionService = serviceProvider.GetRequiredService<IAppVersionControlService>();

            // This must stay here, before it begins it calls launches callback
            _pickAudioResultCallback = new PickAudioResultCallback();
            // The GetContent contract returns the picked content Uri to _pickAudioResultCallback,
            // which forwards it to whichever controller SetController gave it.
            _pickAudioLauncher = RegisterForActivityResult(new AndroidX.Activity.Result.Contract.ActivityResultContracts.GetContent(), _pickAudioResultCallback);
            
            return view;
        }

        public override void OnResume(){
            base.OnResume();
        }

        /// <summary>
        /// Sections must exist before AutoOpenForSectionIfNeedIt runs, because that method
        /// dereferences _permissionsSettingsSection with a null-forgiving operator.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState){
            base.OnViewCreated(view, savedInstanceState);
            InitIndividualSections(view);
            AutoOpenForSectionIfNeedIt();
        }

        /// <summary>
        /// Stops a playing alarm sound when the fragment leaves the foreground; the controller is
        /// null if the alarm-sound section was never built.
        /// </summary>
        public override void OnPause(){
            base.OnPause();
            if (_settingsSectionControllerAlarmSound != null){
                _settingsSectionControllerAlarmSound.StopAlarmIfPlaying();
            }
        }
        
        /// <summary>
        /// Every call follows the same pattern, and the lambda gets the inflated section body and
        /// returns the controller that drives it, with this fragment passed in as owner.
        /// </summary>
        private void InitIndividualSections(View fragmentView){
            if (_generalSettingsSection == null){
                _generalSettingsSection = SettingsSectionFactory.InitSection(fragmentView, Resource.Id.b_settings_section_general_settings, Resource.Id.img_general_settings_section_arrow, Resource.String.settings_section_general_title, (inflatedBody) => new SettingsSectionControllerGeneral(inflatedBody,this));
            	}

            if (_permissionsSettingsSection == null){
                _permissionsSettingsSection = SettingsSectionFactory.InitSection(fragmentView, Resource.Id.b_permissions_section_general_settings, Resource.Id.img_permissions_section_arrow, Resource.String.settings_section_permissions_title, (inflatedBody) => new SettingsSectionControllerPermissions(inflatedBody,this));
            	}
            
            if (_appUpdatesSection == null){
                _appUpdatesSection = SettingsSectionFactory.InitSection(fragmentView, Resource.Id.b_app_updates_section_general_settings, Resource.Id.img_app_updates_section_arrow, Resource.String.settings_section_app_updates_title, (inflatedBody) => new SettingsSectionControllerAppUpdates(inflatedBody,this));
            	}

            if (_alarmSoundSection == null) {
                // Unlike the other sections, this lambda also stores the controller in a field and
                // links it to the picker; if the callback or launcher is null, the controller is
                // built without picker support.
                _alarmSoundSection = SettingsSectionFactory.InitSection(fragmentView, Resource.Id.b_alarm_sound_section_alarm_sound_settings, Resource.Id.img_alarm_sound_section_arrow, Resource.String.settings_section_alarm_sound_title, (inflatedBody) => {
                    _settingsSectionControllerAlarmSound = new SettingsSectionControllerAlarmSound(inflatedBody, this);
                    if ( _pickAudioResultCallback != null && _pickAudioLauncher != null) {
                        _pickAudioResultCallback.SetController(_settingsSectionControllerAlarmSound);
                        _settingsSectionControllerAlarmSound.pickAudioLauncher = _pickAudioLauncher;
                    }
                    return _settingsSectionControllerAlarmSound;
                });
            }

            if (_alertSettingsSection == null){
                _alertSettingsSection = SettingsSectionFactory.InitSection(fragmentView, Resource.Id.b_alert_section_general_settings, Resource.Id.img_alert_section_arrow, Resource.String.settings_section_alert_title, (inflatedBody) => new SettingsSectionControllerAlertSettings(inflatedBody, this));
            }

            if (_generalAlertFilterSection == null){
                _generalAlertFilterSection = SettingsSectionFactory.InitSection(fragmentView, Resource.Id.b_General_alert_filter_section, Resource.Id.img_General_alert_filter_section_arrow, Resource.String.settings_section_general_alert_filter_title, (inflatedBody) => new SettingsSectionControllerGeneralAlertFilter(inflatedBody, this));
            	}
            
            if (_sharedAlertFilterSection == null){
                _sharedAlertFilterSection = SettingsSectionFactory.InitSection(fragmentView, Resource.Id.b_other_unit_alert_filter_section, Resource.Id.img_other_unit_alert_filter_section_arrow, Resource.String.settings_section_other_unit_alert_filter_title, (inflatedBody) => new SettingsSectionControllerSharedAlertFilter(inflatedBody, this));
            	}

            if (_locationAlertSection == null){
                _locationAlertSection = SettingsSectionFactory.InitSection(fragmentView, Resource.Id.b_location_filter_section, Resource.Id.img_location_filter_section_arrow, Resource.String.settings_section_location_title, (inflatedBody) => new SettingsSectionControllerLocationAlert(inflatedBody, this));
            	}
            
            if (_quickAnswerSection == null){
                _quickAnswerSection = SettingsSectionFactory.InitSection(fragmentView, Resource.Id.b_quick_answer_section, Resource.Id.img_quick_answer_section_arrow, Resource.String.settings_section_quick_answer_title, (inflatedBody) => new SettingsSectionControllerQuickAnswer(inflatedBody, this));
            	}
            
            if (_alertTestSection == null){
                _alertTestSection = SettingsSectionFactory.InitSection(fragmentView, Resource.Id.b_alert_test_section_alert_test_settings, Resource.Id.img_alert_test_section_arrow, Resource.String.settings_section_alert_test_title, (inflatedBody) => new SettingsSectionControllerAlertTest(inflatedBody, this));
            	}
        }

        /// <summary>
        /// Errors from the synchronous permission check are tracked and rethrown, while errors from
        /// the version check are only tracked inside the task because nothing awaits it.
        /// </summary>
        public void AutoOpenForSectionIfNeedIt(){
            try{
                OpenPermissionSectionIfNeedIt();
                
                // Async version check
                Task.Run(async () =>
                {
                    try
                    {
                        await CheckCurrentAppVersionAsync();
                    }
                    catch (Exception e)
                    {
                        _analytics.TrackException(e);
                    }
                });
            }
            catch (Exception e){
                _analytics.TrackException(e);
                throw;
            }
        }

        /// <summary>
        /// Relies on OnCreateView having set the context and on InitIndividualSections having
        /// created the permissions section first.
        /// </summary>
        private void OpenPermissionSectionIfNeedIt(){
            if (PermissionHelper.HasMissingPermission(currentValidContext!)){
                _permissionsSettingsSection!.Expand();
            }
        }
        
        private async Task CheckCurrentAppVersionAsync(){
            // Passes the application context and the value 30 to the version service, and only a
            // false result leads to expanding the updates section.
            bool isVersionActual = await _appVersionService.IsVersionActualAsync(currentValidContext!, 30);
            if (!isVersionActual){
                // UI updates must happen on main thread
                _activity?.RunOnUiThread(() => _appUpdatesSection!.Expand());
            }
        }
    }
}
