/*
 * Hosts the app's main screen and its side drawer. On create it either hands control to the splash
 * activity, when the app is not initialized yet, or sets up Firebase, resolves services from the
 * app container, binds views, tab and drawer handlers, and shows the main tab. All navigation goes
 * through ShowScreen, which swaps fragments, sets the toolbar icon and tab indicators, and appends
 * to a screen history that back handling reads. Each resume refreshes the permission banner and
 * the foreground notification, then drives onboarding: a delayed unit-info picker, then category
 * import, then alert permission requests. A background version check toggles the old-version
 * banner.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.View;
using Google.Android.Material.Navigation;
using Firebase;
using Firebase.Analytics;
using Firebase.Crashlytics;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using FirebrigadeSMS.App.Android.Fragments;
using FirebrigadeSMS.Enums;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using FirebrigadeSMS.Listeners;
using Xamarin.Essentials;
using ApplicationScreens = FirebrigadeSMS.Enums.ApplicationScreens;
using Microsoft.Extensions.DependencyInjection;
using System.Diagnostics;
using System.Runtime.Versioning;
using AndroidX.Lifecycle;
using Android.Runtime;
using Android.Graphics;
using Firebrigade.Core.Interfaces;

namespace FirebrigadeSMS.App.Android;

/// <summary>
/// Main Android activity hosting the start screen and root navigation drawer.
/// </summary>
[Activity(Name = "com.lornevex.firebrigadesms.App.Android.MainActivity",
    Theme = "@style/Theme.MaterialComponents.Light.NoActionBar",
    ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
[SupportedOSPlatform("android28.0")]
public class MainActivity
    : AppCompatActivity
    , NavigationView.IOnNavigationItemSelectedListener
{
    /// <summary>
    /// Screen ids stored as ints, in the order they were shown. ShowScreen appends to it unless it
    /// was reached by going back. OnBackPressed and IsBackButtonOn read only the last entry. An
    /// empty list yields 0 through LastOrDefault, which is then cast to ApplicationScreens.
    /// </summary>
    private readonly List<int> _historyStack = [];
    
    /// <summary>
    /// Shared by OnCreate, OnStart and OnResume. Each of them restarts it, so every logged duration
    /// covers only that one callback.
    /// </summary>
    private Stopwatch? _startupTimer;

    // A list of application screens that SHOW ONLY the back button, NOT the menu button. 
    // It can contain other application settings screens as needed.
    private static readonly ApplicationScreens[] SND_SCREENS =
    [
        ApplicationScreens.EditContsctForm, ApplicationScreens.IncidentCategoryList,
        ApplicationScreens.EditIncidentCategory
    ];

    /// <summary>
    /// Assigned in OnCreate only after the splash check has passed. OnStart and OnResume return
    /// early on a redirect, so they never reach these fields while they are still null.
    /// </summary>
    private IServiceProvider serviceProvider = null!;
    private IAnalytics analytics = null!;
    private IPreferenceStore preferenceStore = null!;
    private IIncidentCategoryService incidentCategoryService = null!;
    private IAppVersionControlService appVersionControlService = null!;
    private IRuntimeMetricsProvider runtimeMetricsProvider = null!;
    private INotificationManager _appNotificationManager = null!;
    private IActiveAlarmService _activeAlarmService = null!;

    /// <summary>
    /// Bottom tab views. Their click handlers refresh the permission banner and then switch to the
    /// matching main screen.
    /// </summary>
    private View tabMessages = null!;
    private View tabPhones = null!;
    private View tabSettings = null!;

    /// <summary>
    /// Tab indicator bars. SelectTabIndicator makes at most one of them Visible and sets the rest
    /// to Invisible, so each bar keeps its layout space.
    /// </summary>
    private View vIndicatorMessages = null!;
    private View vIndicatorPhones = null!;
    private View vIndicatorSettings = null!;

    /// <summary>
    /// Container of the main tabbed area. It is hidden whenever a secondary screen such as the
    /// incident category list is shown, and made visible again by ShowMainFragment.
    /// </summary>
    public View vMainScreens = null!;

    /// <summary>
    /// Banner shown while permissions are missing. Tapping it runs a full permission request.
    /// </summary>
    private TextView tvSomePermNotGranted = null!;
    /// <summary>
    /// Banner shown when the installed version differs from the available one. Tapping it opens the
    /// settings tab.
    /// </summary>
    private TextView _tvOldVersionWarning = null!;

    private View btnSupportWithCoffee = null!;
    private AndroidX.AppCompat.Widget.Toolbar appToolbar = null!;
    private FirebaseAnalytics? firebaseAnalytics;
    /// <summary>
    /// Set by the scheduled picker callback the first time it runs. After that, every later
    /// callback in this activity instance returns at once, so the picker is offered at most once
    /// per instance.
    /// </summary>
    private bool _unitDialogAlreadyShown;
    /// <summary>
    /// Set when OnCreate sends control to the splash screen. OnStart and OnResume check it before
    /// touching any service.
    /// </summary>
    private bool _initializationRedirected;
    /// <summary>
    /// True from the first-run resume until category import finishes. It decides whether
    /// HandleUnitInfoPickerCompleted continues onboarding or only requests alert permissions.
    /// </summary>
    private bool _firstRunOnboardingInProgress;
    /// <summary>
    /// Registered with the Application in OnCreate and removed again in OnDestroy.
    /// </summary>
    private CurrentActivityService? activityService;

    // Scheduled unit info dialog display
    private global::Android.OS.Handler? _unitDialogHandler;
    
    /// <summary>
    /// Builds the screen. Any exception is logged and then rethrown, so a failed start still
    /// crashes visibly rather than leaving a half-wired activity.
    /// </summary>
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        // Started before the base call, so the logged time includes all setup work, even when the
        // method fails.
        _startupTimer = Stopwatch.StartNew();
        
        try
        {
            base.OnCreate(savedInstanceState);

            // When the app is not ready, the splash activity is started and this one is finished.
            // The flag makes the later lifecycle callbacks stop before they use services that were
            // never resolved.
            if (!App.IsInitialized)
            {
                _initializationRedirected = true;
                StartActivity(new Intent(this, typeof(SplashActivity)));
                Finish();
                return;
            }

            // The layout must be set before any FindRequiredViewById call below.
            SetContentView(Resource.Layout.activity_main);

            // Crashlytics collection and the open event depend on Firebase returning an app. On a
            // null result the failure is only written to logcat, and startup carries on without
            // Firebase.
            if (FirebaseApp.InitializeApp(this) != null)
            {
                FirebaseCrashlytics.Instance?.SetCrashlyticsCollectionEnabled(Java.Lang.Boolean.ValueOf(true));
                firebaseAnalytics = FirebaseAnalytics.GetInstance(this);
                firebaseAnalytics?.LogEvent("App_open", null);
            }
            else
            {
                global::Android.Util.Log.Error("MainActivity", "Firebase initialization returned null.");
            }

            var validApplication = Application.GetRequiredValueOfType<global::Android.App.Application>();
            // The activity service is registered on the Application, so it receives lifecycle
            // events for every activity. OnDestroy removes it again.
            activityService = new CurrentActivityService();

            validApplication.RegisterActivityLifecycleCallbacks(activityService);

            // Clearing the no-limits and translucent flags keeps the content from being drawn
            // under the status and navigation bars.
            var window = Window.GetRequiredValueOfType<global::Android.Views.Window>();
            window.ClearFlags(WindowManagerFlags.LayoutNoLimits
                              | WindowManagerFlags.TranslucentStatus
                              | WindowManagerFlags.TranslucentNavigation);

            // Every service is resolved from the app-wide container scope. GetRequiredService
            // throws if a registration is absent, and that exception is caught, logged and
            // rethrown below.
            serviceProvider = App.ContainerScope.ServiceProvider;
            analytics = serviceProvider.GetRequiredService<IAnalytics>();

            preferenceStore = serviceProvider.GetRequiredService<IPreferenceStore>();
            incidentCategoryService = serviceProvider.GetRequiredService<IIncidentCategoryService>();
            appVersionControlService = serviceProvider.GetRequiredService<IAppVersionControlService>();
            runtimeMetricsProvider = serviceProvider.GetRequiredService<IRuntimeMetricsProvider>();
            _appNotificationManager = serviceProvider.GetRequiredService<INotificationManager>();
            _activeAlarmService = serviceProvider.GetRequiredService<IActiveAlarmService>();

            // The activity is passed as the lifecycle owner, so a picker completion result is
            // delivered to HandleUnitInfoPickerCompleted only while the activity is started.
            SupportFragmentManager.SetFragmentResultListener(
                BaseUnitInfoPickerFragment.CompletionRequestKey,
                this,
                new UnitInfoPickerResultListener(HandleUnitInfoPickerCompleted));

            vMainScreens = this.FindRequiredViewById<View>(Resource.Id.ll_main_screens);
            tabMessages = this.FindRequiredViewById<View>(Resource.Id.ll_tab_1);
            tabPhones = this.FindRequiredViewById<View>(Resource.Id.ll_tab_2);
            tabSettings = this.FindRequiredViewById<View>(Resource.Id.ll_tab_3);

            vIndicatorMessages = this.FindRequiredViewById<View>(Resource.Id.v_indicator_1);
            vIndicatorPhones = this.FindRequiredViewById<View>(Resource.Id.v_indicator_2);
            vIndicatorSettings = this.FindRequiredViewById<View>(Resource.Id.v_indicator_3);

            tvSomePermNotGranted = this.FindRequiredViewById<TextView>(Resource.Id.tv_some_perm_not_granted);
            _tvOldVersionWarning =  this.FindRequiredViewById<TextView>(Resource.Id.tv_old_version_warning);
            btnSupportWithCoffee = this.FindRequiredViewById<View>(Resource.Id.b_buy_coffee);

            // Each creation resets the stored alert state to stopped, in line with the
            // StopActiveAlarm call at the end of OnCreate.
            preferenceStore.SetValue("current_alert_state", "alert_state_stop");

            tvSomePermNotGranted.Click += (_, _) => { CheckPermissions(); };
            _tvOldVersionWarning.Click += (_, _) => { ShowScreen(ApplicationScreens.AppSettings); };
            // Hidden until CheckCurrentVersionForMainBarAsync finds a mismatch.
            _tvOldVersionWarning.Visibility = ViewStates.Gone;

            // The secondary container starts hidden, so only the main area is visible at first.
            HideSecondaryFragments();
            
            appToolbar = this.FindRequiredViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(appToolbar);
            appToolbar.SetTitleTextColor(new Color(ContextCompat.GetColor(this, Resource.Color.light_box_toolbar_title)));

            // Home-as-up stays enabled so that the toolbar always shows a navigation icon. The
            // burger is the initial icon, and ShowBackButton swaps it later.
            SupportActionBar.GetRequiredValueOfType<AndroidX.AppCompat.App.ActionBar>().SetDisplayHomeAsUpEnabled(true);
            appToolbar.SetNavigationIcon(Resource.Drawable.ic_menu_burger);
            appToolbar.HideOverflowMenu();
            
            var drawer = this.FindRequiredViewById<DrawerLayout>(Resource.Id.drawer_layout);
            // One toolbar button serves two roles. It acts as back when the last history entry is
            // a secondary screen, and opens the drawer otherwise. The choice comes from the
            // history, not from the icon shown.
            appToolbar.NavigationClick += (_, _) =>
            {
                if (IsBackButtonOn())
                {
                    OnBackPressed();
                }
                else
                {
                    drawer.OpenDrawer(GravityCompat.Start);
                }
            };
            var navigationView = this.FindRequiredViewById<NavigationView>(Resource.Id.nav_view);
            navigationView.SetNavigationItemSelectedListener(this);

            // Tab taps refresh the banner with false, so they never trigger a permission prompt.
            tabMessages.Click += (_, _) =>
            {
                CheckPermissions(false);
                ShowScreen(ApplicationScreens.MainApp);
            };

            tabPhones.Click += (_, _) =>
            {
                CheckPermissions(false);
                ShowScreen(ApplicationScreens.PhoneList);
            };

            tabSettings.Click += (_, _) =>
            {
                CheckPermissions(false);
                ShowScreen(ApplicationScreens.AppSettings);
            };

            // Async event handler. If no browser can open the page, the error is tracked and a
            // toast is shown instead of crashing.
            btnSupportWithCoffee.Click += async (_, _) =>
            {
                analytics.PublishInfo(message: "Go to the web - donate app.");
                try
                {
                    await Browser.OpenAsync("https://donations.example/", BrowserLaunchMode.SystemPreferred);
                }
                catch (Exception ex)
                {
                    analytics.TrackException(ex);
                    DialogHelper.ShowToastMessage(this, Resource.String.message_no_browser_available);
                }
            };
            
            // First, we must show main app screen (to have the news)
            ShowScreen(ApplicationScreens.MainApp);
            analytics.PublishInfo(message: "Correct app start - open main screen.");

            runtimeMetricsProvider.GetAppResourceStats();

            // Opening the app stops any alarm that is still sounding.
            _activeAlarmService.StopActiveAlarm("Start main activity - open app. Disable active alarm.");
        }
        catch (Exception ex)
        {
            // If the failure happened before analytics was resolved, the error goes to logcat
            // instead. The throw rethrows the original exception with its stack trace.
            if (analytics != null)
                analytics.TrackException(ex, "OnCreate main screen failed.");
            else
                global::Android.Util.Log.Error("MainActivity", $"OnCreate failed before analytics initialization: {ex}");
            throw;
        }
        finally
        {
            // This also runs after the splash redirect returns early. At that point analytics is
            // still null, so only the timer stops and nothing is logged.
            _startupTimer.Stop();

            analytics?.PublishInfo(message: $"Diagnostic - OnCreate main activity: {_startupTimer.ElapsedMilliseconds} ms");
        }
    }

    /// <summary>
    /// Only measures and logs the start time. The redirect check keeps the method from doing more
    /// after a splash hand-off.
    /// </summary>
    protected override void OnStart()
    {
        _startupTimer = Stopwatch.StartNew();

        try
        {
            base.OnStart();

            if (_initializationRedirected)
            {
                return;
            }
        }
        catch (Exception ex)
        {
            analytics?.TrackException(ex, "OnStart main screen failed.");
            throw;
        }
        finally
        {
            _startupTimer.Stop();

            analytics?.PublishInfo(message: $"Diagnostic - OnStart main activity: {_startupTimer.ElapsedMilliseconds} ms");
        }
    }

    /// <summary>
    /// Runs on every return to the screen, so permissions, the notification, onboarding and the
    /// version banner are all re-evaluated each time the user comes back.
    /// </summary>
    protected override void OnResume()
    {
        _startupTimer = Stopwatch.StartNew();

        try
        {
            base.OnResume();

            if (_initializationRedirected)
            {
                return;
            }

            // Defaults to true, so a device with no stored value is treated as a first run.
            var firstAppRun = preferenceStore.GetValue("first_app_run", defVal: true);
            // Re-reads permissions without prompting and restarts the foreground notification
            // service if its notification has gone.
            CheckPermissions(false);
            ShowMainAppNotificationIfNotActive();

            // Onboarding already started in this instance, for example when returning from a
            // permission dialog. The picker is scheduled again only if unit info is still
            // incomplete and no picker fragment is attached. Otherwise the chain is left where it
            // stands.
            if (_firstRunOnboardingInProgress)
            {
                if (firstAppRun
                    && !preferenceStore.GetValue(
                        "PrefsFirstRunUnitInfoCompleted",
                        defVal: false)
                    && SupportFragmentManager.FindFragmentByTag(
                        nameof(BaseUnitInfoPickerFragment)) == null)
                {
                    ScheduleUnitInfoPicker(allowFirstAppRun: true);
                }

                CheckCurrentVersionForMainBarAsync();
                return;
            }

            // The first resume of a first run starts onboarding. If unit info was already
            // completed earlier, it skips straight to category import. Otherwise it schedules the
            // picker with allowFirstAppRun, so that ShowUnitInfoPickerIfNeeded does not skip it.
            if (firstAppRun)
            {
                _firstRunOnboardingInProgress = true;

                if (preferenceStore.GetValue(
                    "PrefsFirstRunUnitInfoCompleted",
                    defVal: false))
                {
                    ContinueFirstRunOnboarding();
                }
                else
                {
                    ScheduleUnitInfoPicker(allowFirstAppRun: true);
                }
            }
            else
            {
                // Outside the first run, the picker serves as a reminder.
                // ShowUnitInfoPickerIfNeeded declines it when first_app_run is still true or the
                // user chose not to be reminded.
                ScheduleUnitInfoPicker();
            }

            CheckCurrentVersionForMainBarAsync();
        }
        catch (Exception ex)
        {
            analytics?.TrackException(ex, "OnResume main screen failed.");
            throw;
        }
        finally
        {
            _startupTimer.Stop();

            analytics?.PublishInfo(message: $"Diagnostic - OnResume main activity: {_startupTimer.ElapsedMilliseconds} ms");
        }
    }

    /// <summary>
    /// A pending picker callback is dropped here so it cannot fire while the activity is in the
    /// background. The next OnResume schedules it again, as long as it has not run yet.
    /// </summary>
    protected override void OnPause()
    {
        // Cancel scheduled unit dialog when Activity is paused (e.g. screen rotation)
        _unitDialogHandler?.RemoveCallbacksAndMessages(null);
        
        base.OnPause();
    }
    
    protected override void OnDestroy()
    {
        // Each main activity registers its own lifecycle callbacks: a recreated one must not add to them.
        if (activityService != null)
        {
            Application?.UnregisterActivityLifecycleCallbacks(activityService);
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Once a request completes, the foreground notification is restored, but only when every
    /// requested permission was granted.
    /// </summary>
    public override void OnRequestPermissionsResult(
        int requestCode, 
        string[] permissions, 
        [GeneratedEnum] Permission[] grantResults)
    {
        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

        // All returns true for an empty array, so an empty grantResults passes as granted.
        var allPermissionsGranted = grantResults.All(p => p == Permission.Granted);
        // The pattern binds as (A or B), and that result is combined with the grant check.
        // Example: REQUEST_PERMISSIONS with one denied entry shows nothing.
        if (requestCode is PermissionHelper.REQUEST_PERMISSIONS
            or PermissionHelper.REQUEST_SPECIAL_PERMISSION
            && allPermissionsGranted)
        {
            ShowMainAppNotificationIfNotActive();
        }
    }

    /// <summary>
    /// An open drawer takes priority and is closed first. Otherwise back either returns from a
    /// secondary screen or finishes the activity.
    /// </summary>
    public override void OnBackPressed()
    {
        var drawer = this.FindRequiredViewById<DrawerLayout>(Resource.Id.drawer_layout);
        if (drawer.IsDrawerOpen(GravityCompat.Start))
        {
            drawer.CloseDrawer(GravityCompat.Start);
        }
        else
        {
            // Example: with history [MainApp, IncidentCategoryList], MainApp is shown with
            // isFromBack, so it is not appended again, and the last entry is removed, leaving
            // [MainApp].
            var currentScreen = (ApplicationScreens)_historyStack.LastOrDefault();
            if (SND_SCREENS.Contains(currentScreen))
            {
                var screen = _historyStack[^2];
                ShowScreen((ApplicationScreens)screen, true);
                _historyStack.RemoveAt(_historyStack.Count - 1);
            }
            else
            {
                Finish();
            }
        }
    }

    public override bool OnKeyDown(Keycode keyCode, KeyEvent? @event)
    {
        if ((int)Build.VERSION.SdkInt < 5 && keyCode == Keycode.Back && @event?.RepeatCount == 0)
        {
            OnBackPressed();
        }
        
        return base.OnKeyDown(keyCode, @event);
    }
    
    /// <summary>
    /// Every handled item logs an analytics event before acting. Ids with no case fall through and
    /// only close the drawer.
    /// </summary>
    public bool OnNavigationItemSelected(IMenuItem menuItem)
    {
        switch (menuItem.ItemId)
        {
            case Resource.Id.nav_incident_categories:
                analytics.PublishInfo(message: "Go to incident categories");
                ShowScreen(ApplicationScreens.IncidentCategoryList);
                break;
            case Resource.Id.nav_send_email_dev:
                analytics.PublishInfo(message: "Use send email for developers.");
                // Opens an email draft for a report, using the given title and body string
                // resources.
                AppShortcuts.SendReport(this, "developers@support-mail.example", Resource.String.title_email_report, Resource.String.email_report_message);
                break;
            case Resource.Id.nav_test_info:
                analytics.PublishInfo(message: "Open app testing info page.");
                
                try
                {
                    // The browser is opened from a thread-pool task that is not awaited. The inner
                    // catch handles browser failures, while the outer catch sees only failures to
                    // start the task.
                    Task.Run(async () =>
                    {
                        try
                        {
                            await Browser.OpenAsync("https://docs.google.com/document/d/1TCvg09tiyxsEBkYrsPBwgOeJsYYWP3xxkS9bQyMh05Q/edit?usp=sharing");
                        }
                        catch (Exception ex)
                        {
                            analytics.TrackException(ex);
                            DialogHelper.ShowToastMessage(this, Resource.String.message_no_browser_available);
                        }
                    });
                }
                catch (Exception ex)
                {
                    analytics.TrackException(ex);
                    DialogHelper.ShowToastMessage(this, Resource.String.message_no_browser_available); 
                }

                break;
            case Resource.Id.nav_terms_of_use:
                analytics.PublishInfo(message: "Open terms of use.");
                StartActivity(new Intent(this, typeof(TermsOfUseActivity)));
                break;
            case Resource.Id.nav_exit:
                analytics.PublishInfo(message: "Use exit app.");
                Finish();
                break;
        }

        // The drawer is closed for every item, including exit. Returning true marks the item as
        // handled.
        var drawer = this.FindRequiredViewById<DrawerLayout>(Resource.Id.drawer_layout);
        drawer.CloseDrawer(GravityCompat.Start);
        return true;
    }

    /// <summary>
    /// With a request, this first asks for the call-checker permission if needed, then for the
    /// general permissions. Without one, it only re-reads the current state. Either way, it stores
    /// the flags and updates the banner.
    /// </summary>
    public void CheckPermissions(bool withPermissionRequest = true)
    {
        if (withPermissionRequest)
        {
            var context = Application.Context.ApplicationContext.GetRequiredValueOfType<Context>();
            PermissionHelper.RequestCallCheckerPermissionIfNeedIt(this, context);

            PermissionHelper.CheckAndRequestPermissions(this);
        }

        // The previous stored flag is compared with the fresh one. The notification is redrawn
        // only when the state flips. Example: stored false and now missing gives a change, so
        // ShowAppNotification runs.
        var hasMissingPermission = preferenceStore
            .GetValue(PreferenceKeys.app_missing_some_perm, defVal: false);
        var nowHasMissingPermission = PermissionHelper.HasMissingPermission(this);
        // Records whether only optional permissions are missing. This value picks the banner
        // colour.
        var nowHasMissingListenerPermission = PermissionHelper.HasOnlyOptionalPermissionsMissing(this);
        
        preferenceStore.SetValue(PreferenceKeys.app_missing_some_perm, nowHasMissingPermission);
        preferenceStore.SetValue(
            "PrefsAppHasOnlyOptionalPermissionsMissing", 
            nowHasMissingListenerPermission);
        
        UpdateSomePermissionsNotGranted(nowHasMissingPermission, nowHasMissingListenerPermission);
        
        // Update the app notification if permission status changes
        if (hasMissingPermission != nowHasMissingPermission)
        {
            _appNotificationManager.ShowAppNotification();
        }
    }

    /// <summary>
    /// The banner is hidden when nothing is missing. It is dark orange when only optional
    /// permissions are missing, and red when a required one is absent.
    /// </summary>
    public void UpdateSomePermissionsNotGranted(bool hasMissingPerm, bool hasMissingListenerPermOnly)
    {
        tvSomePermNotGranted.Visibility = hasMissingPerm ? ViewStates.Visible : ViewStates.Gone;
        if (!hasMissingPerm) 
            return;
        
        if (hasMissingListenerPermOnly)
        {
            tvSomePermNotGranted.SetBackgroundColor(Color.DarkOrange);
        }
        else
        {
            tvSomePermNotGranted.SetBackgroundColor(Color.Red);
        }
    }
    
    private void ScheduleUnitInfoPicker(bool allowFirstAppRun = false)
    {
        // The main looper is used so the delayed callback runs on the UI thread. The handler is
        // created once and kept, so that OnPause can cancel what it posted.
        var looper = global::Android.OS.Looper.MainLooper ?? global::Android.OS.Looper.MyLooper();
        var validLooper = looper.GetRequiredValueOfType<global::Android.OS.Looper>();

        _unitDialogHandler ??= new global::Android.OS.Handler(validLooper);

        // Always cancel the previous scheduled dialog - always allow a new one
        _unitDialogHandler.RemoveCallbacksAndMessages(null);
        // The callback runs after 250 ms. It stops if it already ran, if the activity is going
        // away, or if state is saved, since showing a dialog fragment after a state save throws.
        // It then marks itself as run even when no dialog appeared. In that case it treats the
        // step as completed, so onboarding or the permission requests still go on.
        _unitDialogHandler.PostDelayed(() =>
        {
            if (_unitDialogAlreadyShown || IsFinishing || IsDestroyed || SupportFragmentManager.IsStateSaved)
                return;

            var dialogShown = ShowUnitInfoPickerIfNeeded(allowFirstAppRun);
            _unitDialogAlreadyShown = true;
            if (!dialogShown)
            {
                HandleUnitInfoPickerCompleted();
            }
        }, 250);
    }
    
    /// <summary>
    /// Returns true when a picker is shown or already attached, and false when none is needed. On
    /// false, the caller moves straight on to completion.
    /// </summary>
    private bool ShowUnitInfoPickerIfNeeded(bool allowFirstAppRun = false)
    {
        try
        {
            var firstAppRun = preferenceStore
                .GetValue("first_app_run", defVal: true);

            var dontRemindAgain = preferenceStore
                .GetValue("PrefsDontRemindAgainUnitDialog", defVal: false);

            // Example: first_app_run true and allowFirstAppRun false gives false, meaning no
            // picker. "Don't remind again" suppresses the picker in every mode.
            if ((!allowFirstAppRun && firstAppRun) || dontRemindAgain)
                return false;
            
            var clntUnitName = preferenceStore
                .GetValue("PrefsClientBaseUnit", string.Empty)!;

            var clntEmailName = preferenceStore
                .GetValue(PreferenceKeys.client_email, string.Empty)!;

            var unitNameIsMissing = string.IsNullOrWhiteSpace(clntUnitName);
            var userEmailIsMissing = string.IsNullOrWhiteSpace(clntEmailName);
            // A blank unit name or a blank email is enough to show the picker.
            var infoDataMissing = unitNameIsMissing || userEmailIsMissing;

            if (infoDataMissing)
            {
                analytics.PublishInfo(message: $"Show add base tester info dialog. " +
                    $"Current unit name: {(unitNameIsMissing ? "Undefined" : clntUnitName)} " +
                    $"Current user email: {(userEmailIsMissing ? "Undefined" : clntEmailName)}");

                var unitInfoFragmentTag = nameof(BaseUnitInfoPickerFragment);
                // A picker that is already attached counts as shown, so a second one is never
                // stacked on top.
                if (SupportFragmentManager.FindFragmentByTag(unitInfoFragmentTag) != null)
                    return true;

                var unitInfoPickerFragment = new BaseUnitInfoPickerFragment();
                unitInfoPickerFragment.Show(SupportFragmentManager, unitInfoFragmentTag);
                
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            analytics.TrackException(ex, message: "Failed to run ShowUnitInfoPickerIfNeeded.");
            // Any failure counts as no dialog, so the caller carries on with the completion path
            // instead of stalling.
            return false;
        }
    }

    /// <summary>
    /// Reached from the picker's result listener, or directly when no picker was needed. Outside
    /// onboarding it only asks for alert permissions. During onboarding it stores that unit info is
    /// done, so a recreated activity skips the picker, and then moves on to category import.
    /// </summary>
    private void HandleUnitInfoPickerCompleted()
    {
        if (IsFinishing || IsDestroyed)
            return;

        if (!_firstRunOnboardingInProgress)
        {
            PermissionHelper.CheckAndRequestAlertPermissions(this);
            return;
        }

        preferenceStore.SetValue("PrefsFirstRunUnitInfoCompleted", true);
        ContinueFirstRunOnboarding();
    }

    /// <summary>
    /// Default incident categories are imported behind a modal dialog. Its completion callback ends
    /// onboarding and then asks for alert permissions, so those come last in the first-run
    /// sequence.
    /// </summary>
    private void ContinueFirstRunOnboarding()
    {
        if (IsFinishing || IsDestroyed)
            return;

        incidentCategoryService.ImportDefaultIncidentCategoriesWithModal(
            this,
            firstAppRunCheck: true,
            onCompleted: () =>
            {
                _firstRunOnboardingInProgress = false;
                PermissionHelper.CheckAndRequestAlertPermissions(this);
            });
    }
    
    /// <summary>
    /// The up flag stays enabled in both states, and only the indicator drawable switches between
    /// the back arrow and the burger.
    /// </summary>
    public void ShowBackButton(bool show)
    {
        var actionBar = SupportActionBar.GetRequiredValueOfType<AndroidX.AppCompat.App.ActionBar>();
        actionBar.SetHomeAsUpIndicator(show ? Resource.Drawable.outline_arrow_back_white_48 : Resource.Drawable.ic_menu_burger);
        actionBar.SetDisplayHomeAsUpEnabled(true);
    }

    /// <summary>
    /// The single entry point for switching screens. Its body is posted to the UI thread, so it can
    /// be called from any handler.
    /// </summary>
    public void ShowScreen(ApplicationScreens screen, bool isFromBack = false)
    {
        RunOnUiThread(() =>
        {
            // The secondary fragment is removed first, so choosing a main tab also closes a
            // secondary screen.
            HideSecondaryFragments();

            var showMainScreens = true;

            // Screens without a case here still update the indicators and the back icon, and are
            // recorded in the history, but their fragment and title stay unchanged, and
            // showMainScreens stays true.
            switch (screen)
            {
                case ApplicationScreens.MainApp:
                    analytics.PublishInfo(message: "Show main screen");
                    ShowMainFragment(new AlertRecordHistoryFragment());
                    ChangeTitle(Resource.String.home_screen_title);
                    break;
                case ApplicationScreens.PhoneList:
                    analytics.PublishInfo(message: "Show phone list screen");
                    ShowMainFragment(new PhoneListFragment());
                    ChangeTitle(Resource.String.phone_list_screen_title);
                    break;
                case ApplicationScreens.AppSettings:
                    analytics.PublishInfo(message: "Show settings screen");
                    ShowMainFragment(new AppSettingsFragment());
                    ChangeTitle(Resource.String.settings_list_screen_title);
                    break;
                case ApplicationScreens.IncidentCategoryList: //secondary screens
                    analytics.PublishInfo(message: "Show inciden categories screen");
                    ShowSndScreen(screen);
                    ChangeTitle(Resource.String.incident_category_list_screen_title);
                    // A secondary screen hides the main area and turns the toolbar button into
                    // back.
                    showMainScreens = false;
                    break;
            }

            SelectTabIndicator(screen);
            ShowBackButton(!showMainScreens);

            vMainScreens.Visibility = showMainScreens ? ViewStates.Visible : ViewStates.Gone;

            // Back navigation passes true, so the entry it returns to is not recorded twice.
            if (!isFromBack) 
                AddToTheHistoryStack(screen);
        });
    }

    /// <summary>
    /// Appends without any limit, so the list grows with every screen change that is not a back
    /// step.
    /// </summary>
    public void AddToTheHistoryStack(ApplicationScreens screen)
    {
        _historyStack.Add((int)screen);
    }

    public void ChangeTitle(int resId)
    {
        appToolbar.Title = GetString(resId);
    }

    /// <summary>
    /// Only the incident category list has a secondary fragment. Any other screen does nothing
    /// here.
    /// </summary>
    private void ShowSndScreen(ApplicationScreens screen)
    {
        switch (screen)
        {
            case ApplicationScreens.IncidentCategoryList:
                analytics.PublishInfo(message: "Show inciden categories screen as secondary screen");
                ShowIncidentCategoriesFragment();
                break;
        }
    }

    /// <summary>
    /// Fragment commits run asynchronously, but the container is hidden right away.
    /// </summary>
    private void HideSecondaryFragments()
    {
        var fragment = SupportFragmentManager.FindFragmentById(Resource.Id.f_secondary_container);
        if (fragment != null)
            SupportFragmentManager.BeginTransaction().Remove(fragment).Commit();

        var secondaryContainer = this.FindRequiredViewById<FrameLayout>(Resource.Id.f_secondary_container);
        secondaryContainer.Visibility = ViewStates.Gone;
    }
    /// <summary>
    /// Uses the same last-entry rule as OnBackPressed, so the toolbar button and the system back
    /// button agree.
    /// </summary>
    private bool IsBackButtonOn()
    {
        var currentScreen = (ApplicationScreens)_historyStack.LastOrDefault();
        return SND_SCREENS.Contains(currentScreen);
    }

    /// <summary>
    /// A secondary screen matches none of the three tabs, so all indicators become Invisible.
    /// </summary>
    private void SelectTabIndicator(ApplicationScreens tab)
    {
        vIndicatorMessages.Visibility = tab == ApplicationScreens.MainApp ? ViewStates.Visible : ViewStates.Invisible;
        vIndicatorPhones.Visibility = tab == ApplicationScreens.PhoneList
            ? ViewStates.Visible
            : ViewStates.Invisible;
        vIndicatorSettings.Visibility = tab == ApplicationScreens.AppSettings
            ? ViewStates.Visible
            : ViewStates.Invisible;
    }
    
    /// <summary>
    /// The new fragment is not added to the back stack. When ShowScreen calls this, it then sets
    /// the back icon again from its own screen type.
    /// </summary>
    public void ShowMainFragment(AndroidX.Fragment.App.Fragment fragment)
    {
        var existingFragment = SupportFragmentManager.FindFragmentById(Resource.Id.f_main_container);
        if (existingFragment != null)
        {
            SupportFragmentManager.BeginTransaction().Remove(existingFragment).Commit();
        }

        var transaction = SupportFragmentManager.BeginTransaction();
        transaction.Replace(Resource.Id.f_main_container, fragment);
        transaction.Commit();
        ShowBackButton(false);
        vMainScreens.Visibility = ViewStates.Visible;
    }

    /// <summary>
    /// Sets the title, then swaps in a new categories fragment.
    /// </summary>
    public void ShowIncidentCategoriesFragment()
    {
        ChangeTitle(Resource.String.incident_category_list_screen_title);
        ReplaceSecondaryFragment(new IncidentCategoriesFragment());
    }

    /// <summary>
    /// Replaces the secondary fragment and adds the change to the fragment back stack. It then
    /// hides the main area and shows the secondary container.
    /// </summary>
    public void ReplaceSecondaryFragment(AndroidX.Fragment.App.Fragment fragment)
    {
        var existingFragment = SupportFragmentManager.FindFragmentById(Resource.Id.f_secondary_container);
        if (existingFragment != null)
        {
            SupportFragmentManager.BeginTransaction().Remove(existingFragment).Commit();
        }
            
        var transaction = SupportFragmentManager.BeginTransaction();
        transaction.Replace(Resource.Id.f_secondary_container, fragment);
        transaction.AddToBackStack(null);
        transaction.Commit();
        vMainScreens.Visibility = ViewStates.Gone;
        var secondaryContainer = this.FindRequiredViewById<FrameLayout>(Resource.Id.f_secondary_container);
        secondaryContainer.Visibility = ViewStates.Visible;
    }
    
    /// <summary>
    /// Fire-and-forget check on a thread-pool task, so OnResume never waits on the network.
    /// </summary>
    private void CheckCurrentVersionForMainBarAsync()
    {
        _ = Task.Run(async () => 
        {
            try
            {
                var validContext = Application.Context.ApplicationContext.GetRequiredValueOfType<Context>();
                // (context, timeoutSeconds)
                var availableVersion = await appVersionControlService.GetAvailableAppVersionAsync(validContext, 10);

                // View changes are posted back to the UI thread. A null result means no version is
                // known, so the banner stays hidden.
                RunOnUiThread(() =>
                {
                    if (availableVersion == null)
                    {
                        _tvOldVersionWarning.Visibility = ViewStates.Gone;
                        return;
                    }

                    var appVersion = validContext.PackageManager.GetRequiredValueOfType<global::Android.Content.PM.PackageManager>()
                        .GetPackageInfo(validContext.PackageName, 0)?.VersionName;

                    // Example: installed "1.4" and available "1.5" gives not equal, so the banner
                    // is shown. An unreadable installed version also shows it.
                    var isActual = appVersion?.Equals(availableVersion) ?? false;

                    _tvOldVersionWarning.Visibility =
                        isActual ? ViewStates.Gone : ViewStates.Visible;
                });
            }
            catch (Exception ex)
            {
                // Failures are only tracked, and the banner keeps its previous visibility.
                analytics.TrackException(ex, "CheckCurrentVersionForMainBarAsync failed");
            }
        });
    }

    /// <summary>
    /// Starts the foreground notification service only when the main app notification is not
    /// currently visible.
    /// </summary>
    private void ShowMainAppNotificationIfNotActive()
    {
        if (_appNotificationManager == null)
        {
            analytics.PublishUnexpectedNull(() => _appNotificationManager);
            return;
        }
        
        if (!_appNotificationManager.IsNotificationVisible(NotificationConstants.MainAppNotificationId))
        {
            var serviceIntent = new Intent(this, typeof(ForegroundNotificationService));
            // From Android 8.0 onward, the service is started with StartForegroundService, as the
            // platform requires for a service that will call startForeground.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                ContextCompat.StartForegroundService(this, serviceIntent);
            }
            else
            {
                StartService(serviceIntent);
            }
        }
    }
}
