using System;
using System.Diagnostics;
using AndroidX.Core.Content;
using Firebrigade.Core.Commands;
using Firebrigade.Core.Enums;
using Firebrigade.Core.Events;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Firebrigade.Core.Queries;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Wolverine;
using Guard = Firebrigade.Core.Helpers.Guard;

namespace FirebrigadeSMS.App.Android;

/// <summary>
/// The window flags and the wake lock used below assume Android 9 or later; the attribute limits
/// platform-analysis warnings to that level.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("android28.0")]
[Activity(Label = "AlertActivity",
    Theme = "@style/Theme.MaterialComponents.Light.NoActionBar",
    Immersive = true, StateNotNeeded = true, NoHistory = true,
    ScreenOrientation = ScreenOrientation.Portrait,
    ParentActivity = typeof(MainActivity),
    LaunchMode = LaunchMode.SingleTop)]
public class AlertActivity : Activity
{
    private Stopwatch _startupTimer = null!;

    private global::Android.OS.PowerManager.WakeLock? wakeLock;
    private InterruptionFilter? _prevIntSettings;
    private IAnalytics analytics = null!;
    private IPhoneNumbersStore phoneNumberStore = null!;
    private IPreferenceStore preferenceStore = null!;
    private IActiveAlarmService activeAlarmService = null!;
    private INotificationManager _appNotificationManager = null!;
    private IMessageBus _messageBus = null!;
    private IAlertStateManager _alertStateManager = null!;

    //Declare the UI elements
    private Button ibClose = null!;
    private TextView tvMessage = null!;
    private Button bYes = null!;
    private Button bNo = null!;
    private View llAlertCategoryBg = null!;
    private TextView tvAlertCategoryKey = null!;
    private TextView tvAlertCategoryNote = null!;
    private TextView tvAlertResponseRequest = null!;
    private TextView tvAlertCloseHelp = null!;
    private LinearLayout llAlertResponseBtns = null!;

    private TextView tvAlertCurrentDistance = null!;
    private TextView tvAlertSinceAlert = null!;
    private LinearLayout llReachedStationStatus = null!;
    private TextView tvReachedStation = null!;
    private TextView tvLastAlertId = null!;

    /// <summary>
    /// Zero or less means no known alert record; reaction events are sent only when this is
    /// positive. Set on the UI thread and read by the background update loop.
    /// </summary>
    private long CurrentAlertId;
    private CancellationTokenSource? _cancellationTokenSource;
    private bool _initializationRedirected;
    /// <summary>
    /// Set when another alert screen already owns the alert, so OnDestroy leaves the shared alarm,
    /// wake lock and state alone.
    /// </summary>
    private bool _isDuplicateInstance;
    private global::Android.OS.Handler? _autoCloseHandler;
    private Action? _autoCloseAction;
    /// <summary>
    /// Written on the UI thread and read by the background loop, so volatile keeps each read
    /// current.
    /// </summary>
    private volatile bool _reachedStationAlready = false;

    protected override void OnCreate(global::Android.OS.Bundle? savedInstanceState)
    {
        _startupTimer = Stopwatch.StartNew();

        try
        {
            base.OnCreate(savedInstanceState);

            // The service container is not ready yet. Relaunch through the splash screen with all
            // incoming extras and the alert destination, and mark this instance so OnDestroy skips
            // its teardown.
            if (!App.IsInitialized)
            {
                _initializationRedirected = true;
                var splashIntent = new global::Android.Content.Intent(this, typeof(SplashActivity));
                var currentExtras = Intent?.Extras;
                if (currentExtras != null)
                {
                    splashIntent.PutExtras(currentExtras);
                }

                splashIntent.PutExtra(SplashActivity.DestinationExtra, SplashActivity.AlertDestination);
                StartActivity(splashIntent);
                Finish();
                return;
            }

            // Sets the content for the view
            SetContentView(Resource.Layout.alert_layout2);

            var sp = App.ContainerScope!.ServiceProvider;
            preferenceStore = sp.GetRequiredService<IPreferenceStore>();
            phoneNumberStore = sp.GetRequiredService<IPhoneNumbersStore>();
            analytics = sp.GetRequiredService<IAnalytics>();
            activeAlarmService = sp.GetRequiredService<IActiveAlarmService>();
            _appNotificationManager = sp.GetRequiredService<INotificationManager>();
            _messageBus = sp.GetRequiredService<IMessageBus>();
            _alertStateManager = sp.GetRequiredService<IAlertStateManager>();

            if (Window is not null)
            {
                // Option I) To make activity displayed a lock screen (show show the screen even the device is code locked yet)!!!
                Window.SetFlags(WindowManagerFlags.TurnScreenOn | WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard | WindowManagerFlags.Fullscreen,
                    WindowManagerFlags.TurnScreenOn | WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard | WindowManagerFlags.Fullscreen);
            }
            else
            {
                analytics.PublishWarning("On create alert activity - Window is null. Unable to set flags.");
            }

            // IsClosed is set by CloseAll. A fresh launch that finds it set goes back to the main
            // screen instead and clears the flag, so only the next launch is redirected.
            if (_alertStateManager.IsClosed)
            {
                var intent = new global::Android.Content.Intent(this, typeof(MainActivity));
                intent.AddFlags(global::Android.Content.ActivityFlags.ClearTop);
                StartActivity(intent);
                _alertStateManager.IsClosed = false;

                analytics.PublishWarning("Finish alert activity from OnCreate method.");
                Finish();
                return;
            }

            // Set the current alert state
            preferenceStore.SetValue("current_alert_state", "alert_state_running");

            // Retrieve views controls
            llAlertCategoryBg ??= this.FindRequiredViewById<View>(Resource.Id.ll_alert_category_bg);
            tvAlertCategoryKey ??= this.FindRequiredViewById<TextView>(Resource.Id.tv_alert_category_key);
            tvAlertCategoryNote ??= this.FindRequiredViewById<TextView>(Resource.Id.tv_alert_category_note);
            tvAlertCloseHelp ??= this.FindRequiredViewById<TextView>(Resource.Id.tv_how_to_close_alert);
            tvAlertResponseRequest ??= this.FindRequiredViewById<TextView>(Resource.Id.answr_head);
            llAlertResponseBtns ??= this.FindRequiredViewById<LinearLayout>(Resource.Id.ll_buttons);
            tvAlertSinceAlert ??= this.FindRequiredViewById<TextView>(Resource.Id.tv_alert_since_alert);
            tvAlertCurrentDistance ??= this.FindRequiredViewById<TextView>(Resource.Id.tv_alert_current_distance);
            llReachedStationStatus ??= this.FindRequiredViewById<LinearLayout>(Resource.Id.ll_reachedStationStatus);
            tvReachedStation ??= this.FindRequiredViewById<TextView>(Resource.Id.tv_reachedStation);
            tvLastAlertId ??= this.FindRequiredViewById<TextView>(Resource.Id.tv_last_alert_id);

            tvAlertCategoryKey.Visibility = ViewStates.Gone; // Start hidden
            tvAlertCategoryNote.Visibility = ViewStates.Gone;

            tvMessage ??= this.FindRequiredViewById<TextView>(Resource.Id.tv_content);
            bYes ??= this.FindRequiredViewById<Button>(Resource.Id.b_answer_yes);
            bNo ??= this.FindRequiredViewById<Button>(Resource.Id.b_answer_no);
            ibClose ??= this.FindRequiredViewById<Button>(Resource.Id.ib_close);

            //Attach event handler to buttons
            bYes.Click += async (v, _) =>
            {
                RunOnUiThread(() =>
                {
                    var clickedView = Guard.GetRequiredValueOfType<View>(v, nameof(v));
                    var grayColor = new global::Android.Graphics.Color(ContextCompat.GetColor(this, Resource.Color.hideButtonGray));
                    clickedView.BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(grayColor);
                    clickedView.Enabled = false;
                    bNo.BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(grayColor);
                    bNo.Enabled = false;
                    ibClose.SetBackgroundResource(Resource.Drawable.button_ok_shape);
                });

                SilentAll();

                TrySendQuickAnswer(isPositive: true);

                if (CurrentAlertId > 0)
                {
                    var command = new SetAlertReactionEvent(CurrentAlertId, AlertReaction.Positive);
                    await InvokeAlertUpdateAsync(command, "Saving positive alert reaction failed.");
                }
            };

            // CloseAll calls Finish, but the quick answer SMS and the saved reaction still run
            // afterwards in this handler.
            bNo.Click += async (v, _) =>
            {
                RunOnUiThread(() =>
                {
                    var clickedView = Guard.GetRequiredValueOfType<View>(v, nameof(v));
                    clickedView.SetBackgroundResource(Resource.Color.buttonshape_hide);
                    clickedView.Enabled = false;

                    bYes.Enabled = false;
                });

                SilentAll();
                //make sound & vibration off
                //close alarm activity and return to main UI

                CloseAll();
                TrySendQuickAnswer(isPositive: false);

                if (CurrentAlertId > 0)
                {
                    var command = new SetAlertReactionEvent(CurrentAlertId, AlertReaction.Negative);
                    await InvokeAlertUpdateAsync(command, "Saving negative alert reaction failed.");
                }
            };

            // The reaction time is saved before closing so it is recorded even though the screen
            // finishes right after.
            ibClose.Click += async (s, e) =>
            {
                if (CurrentAlertId > 0)
                {
                    var command = new SetAlertReactionTimeEvent(CurrentAlertId);
                    await InvokeAlertUpdateAsync(command, "Saving alert response time failed.");
                }

                SilentAll();
                CloseAll();
            };

            Init();
        }
        catch (Exception ex)
        {
            // Analytics is still null when the failure happens before the services are resolved.
            if (analytics != null)
            {
                analytics.TrackException(ex, "OnCreate alert screen failed.");
            }
            else
            {
                global::Android.Util.Log.Error(nameof(AlertActivity), $"OnCreate failed before analytics initialization: {ex}");
            }
            throw;
        }
        finally
        {
            _startupTimer.Stop();
            // This also runs on the early-return paths, including the splash redirect where
            // analytics was never assigned, hence the null-conditional call.
            analytics?.PublishInfo($"Diagnostic - OnCreate alert activity: {_startupTimer.ElapsedMilliseconds} ms");
        }
    }

    /// <summary>
    /// Callers are async void click handlers, so an exception escaping here would bring down the
    /// process. Failures are tracked and shown as a toast instead of being rethrown.
    /// </summary>
    private async Task InvokeAlertUpdateAsync<TMessage>(TMessage message, string failureContext)
        where TMessage : class
    {
        try
        {
            await _messageBus.InvokeAsync(message);
        }
        catch (Exception ex)
        {
            analytics.TrackException(ex, failureContext);
            DialogHelper.ShowToastMessage(this, Resource.String.database_connection_alert_failed, ToastLength.Long);
        }
    }

    protected override void OnNewIntent(global::Android.Content.Intent? intent)
    {
        _startupTimer = Stopwatch.StartNew();

        try
        {
            base.OnNewIntent(intent);
            if (intent == null) return;

            // A missing extra gives 0, and SetupUiAlarm then shows the unknown-alert text.
            var currentAlarmId = intent.GetLongExtra(SplashActivity.AlertRecordIdExtra, 0);
            SetupUiAlarm(currentAlarmId);

            // Reschedule auto-close timer for duplicate alert intents
            ScheduleAlertScreenAutoClose();
        }
        catch (Exception ex)
        {
            analytics.TrackException(ex, "OnNewIntent alert screen failed.");
            throw;
        }
        finally
        {
            _startupTimer.Stop();
            analytics.PublishInfo($"Diagnostic - OnNewIntent alert activity: {_startupTimer.ElapsedMilliseconds} ms");
        }
    }

    private void Init()
    {
        // Only one alert screen may own the alert. A second instance finishes right away, and its
        // OnDestroy does not tear down the state of the one already shown.
        if (_alertStateManager.IsOn)
        {
            analytics.PublishWarning("Finish alert activity from Init method.");
            _isDuplicateInstance = true;
            Finish();
            return;
        }

        // Set before the try, so IsOn stays true even if reading the extras fails. It is cleared
        // only by CloseAll or by the Reset in OnDestroy.
        _alertStateManager.IsOn = true;

        try
        {
            var validIntent = Guard.GetRequiredValueOfType<global::Android.Content.Intent>(Intent, nameof(Intent));
            var extras = Guard.GetRequiredValueOfType<global::Android.OS.Bundle>(validIntent.Extras, "validIntent.Extras");

            var message = Guard.GetRequiredValueOfType<string>(extras.GetString("message"), "extras.GetString(\"message\")");
            var phoneNumber = Guard.GetRequiredValueOfType<string>(extras.GetString("phone"), "extras.GetString(\"phone\")");
            var isNotificationStart = extras.GetString("isNotificationStart");
            var currentAlarmId = extras.GetLong(SplashActivity.AlertRecordIdExtra);

            _appNotificationManager.ShowPeriodicAlertNotification(currentAlarmId, phoneNumber, message);

            extras.Clear();

            // UI initialization
            SetupUiAlarm(currentAlarmId);
            tvMessage.Text = message;

            // Option I) To make activity displayed a lock screen (show show the screen even the device is code locked yet)!!!
            if (Window is not null)
                Window.SetFlags(WindowManagerFlags.TurnScreenOn | WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard | WindowManagerFlags.Fullscreen,
                    WindowManagerFlags.TurnScreenOn | WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.DismissKeyguard | WindowManagerFlags.Fullscreen);
            else
                {
                    analytics.PublishWarning("Alert init method - Window is null. Unable to set flags.");
                }

            var powerManager = Guard.GetRequiredValueOfType<global::Android.OS.PowerManager>(GetSystemService(PowerService), "GetSystemService(PowerService)");
            var wakeLockCandidate = powerManager.NewWakeLock(global::Android.OS.WakeLockFlags.ScreenBright |
                                                             global::Android.OS.WakeLockFlags.AcquireCausesWakeup, "hasiciSMS:alertLock");
            wakeLock = Guard.GetRequiredValueOfType<global::Android.OS.PowerManager.WakeLock>(wakeLockCandidate, nameof(wakeLockCandidate));

            // Stop playing alarm sound after the time set in preferences
            int stopAlarmMinutes = preferenceStore.GetValue<int>("alarm_stop", AlarmHelper.DefaultAlarmStopTime);
            // Zero or negative values fall back to the default.
            if (stopAlarmMinutes <= 0) // Fallback if getting the value goes sour
            {
                stopAlarmMinutes = AlarmHelper.DefaultAlarmStopTime;
            }

            // The wake lock outlives the alarm stop time by five minutes. For example, 10 minutes
            // gives (10 + 5) * 60 * 1000 = 900000 ms.
            var stopSoundMilliSeconds = (stopAlarmMinutes + 5) * 60L * 1000L;
            // The timed Acquire releases itself, so the screen is not kept on forever if OnDestroy
            // never runs.
            wakeLock.Acquire(stopSoundMilliSeconds);

            _alertStateManager.IsAlertDialogOpen = true;

            // Only a value that parses as true, ignoring case, stops the alarm here. A missing or
            // unparsable value leaves it running.
            if (bool.TryParse(isNotificationStart, out var isFromNotification) && isFromNotification)
            {
                activeAlarmService.StopActiveAlarm("Tap to alert notification.");
            }

            // Deleting test phone number
            var currTestMessageId = preferenceStore.GetValue<long>("test_message", -1);
            // A positive stored id marks a test message. Its phone number entry is deleted and the
            // preference cleared, so this happens once.
            if (currTestMessageId > 0)
            {
                phoneNumberStore.Delete(currTestMessageId);
                preferenceStore.ClearValues("test_message");
            }

            // Schedule auto-close after configured timeout
            ScheduleAlertScreenAutoClose();
        }
        catch (Exception ex)
        {
            analytics.TrackException(ex);
        }
    }

    /// <summary>
    /// Teardown order: stop the UI loop and the auto-close timer first so neither fires during
    /// cleanup, then silence the alarm, release the screen, reset the stored state and the
    /// interruption filter, and reset the shared state last.
    /// </summary>
    protected override void OnDestroy()
    {
        // A redirected or duplicate instance never took the alert: the shown alert keeps its alarm and state.
        if (_initializationRedirected || _isDuplicateInstance)
        {
            base.OnDestroy();
            return;
        }

        try
        {
            StopDistanceUpdate();
            _autoCloseHandler?.RemoveCallbacks(_autoCloseAction!);

            activeAlarmService.StopActiveAlarm("Close alert dialog. OnDestroy method.");

            // The timed Acquire may already have released the lock, and releasing a lock that is
            // no longer held throws.
            if (wakeLock != null && wakeLock.IsHeld)
            {
                wakeLock.Release();
            }

            //Resetting the current alert state
            preferenceStore.SetValue("current_alert_state", "alert_state_stop");

            // Holds a value only if SetInterruptionFilter saved one; otherwise the filter is left
            // as it is.
            if (_prevIntSettings != null)
            {
                SetInterruptionFilter(_prevIntSettings.Value);
            }

            _alertStateManager.Reset();
        }
        catch (Exception ex)
        {
            if (analytics != null)
            {
                analytics.TrackException(ex);
            }
            else
            {
                global::Android.Util.Log.Error(nameof(AlertActivity), $"OnDestroy failed before analytics initialization: {ex}");
            }
        }

        // Exceptions above are swallowed, so the base call always runs, as Android requires.
        base.OnDestroy();
    }

    /// <summary>
    /// Back is ignored, so the screen can be left only through its buttons or the auto-close timer.
    /// </summary>
    public override void OnBackPressed()
    {
        // Prevents Back Press Disabled
        // do nothing.
    }

    /// <summary>
    /// Every key press is reported as handled, so the activity's default key handling never runs.
    /// </summary>
    public override bool OnKeyDown(global::Android.Views.Keycode keyCode, global::Android.Views.KeyEvent? @event)
    {
        return true;
    }

    public override bool OnKeyUp(global::Android.Views.Keycode keyCode, global::Android.Views.KeyEvent? @event)
    {
        return true;
    }

    // https://stackoverflow.com/a/76060898/
    private void SetInterruptionFilter(InterruptionFilter filter = InterruptionFilter.All)
    {
        // The filter is changed only with notification policy access. Without it nothing is saved,
        // so nothing is restored later.
        if ((int)global::Android.OS.Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid6)
        {
            var notificationManager = Guard.GetRequiredValueOfType<global::Android.App.NotificationManager>(
                GetSystemService(global::Android.Content.Context.NotificationService), "GetSystemService(Context.NotificationService)");
            //Only proceed if API 23+ and notification policy is accessible
            if (notificationManager.IsNotificationPolicyAccessGranted)
            {
                //Saving current state, so we can set it back later
                _prevIntSettings = notificationManager.CurrentInterruptionFilter;

                //Setting interruption filter, using passed param
                notificationManager.SetInterruptionFilter(filter);
            }
        }
    }

    //Stop all sound & glow settings. But not close dialog. From MainActivity.cs
    private void SilentAll()
    {
        activeAlarmService.StopActiveAlarm("Set silent all");
    }

    //Close alert dialog and optionally return to main screen.
    private void CloseAll(bool canOpenMainApp = true)
    {
        // Clearing IsOn lets the next alert open a screen. IsClosed makes the next OnCreate
        // redirect to the main screen once.
        _alertStateManager.IsOn = false;
        _alertStateManager.IsClosed = true;
        StopDistanceUpdate();
        _appNotificationManager.CloseAppNotification(NotificationConstants.AlertNotificationId);

        if (canOpenMainApp)
        {
            var openMainActivityIntent = new global::Android.Content.Intent(this, typeof(MainActivity));
            openMainActivityIntent.AddFlags(global::Android.Content.ActivityFlags.NewTask | global::Android.Content.ActivityFlags.ClearTop); // Set the flags
            StartActivity(openMainActivityIntent); // Launch the activity with the flags
        }

        analytics.PublishInfo("Finish alert activity from CloseAll method.");
        Finish();
    }

    /// <summary>
    /// Sends only when the matching option is on and both the phone number and the message text are
    /// non-empty.
    /// </summary>
    private void TrySendQuickAnswer(bool isPositive)
    {
        var flagName = isPositive ? "qa_message_pos_send" : "qa_message_neg_send";
        if (!preferenceStore.GetValue<bool>(flagName, false))
        {
            return;
        }

        var phone = preferenceStore.GetValue<string>("qa_phone", "");
        var msg = preferenceStore.GetValue<string>(isPositive ? "qa_message_pos" : "qa_message_neg", "");
        if (string.IsNullOrEmpty(phone) || string.IsNullOrEmpty(msg))
        {
            return;
        }

        Helpers.SmsHelper.SendSmsMessage(this, analytics, phone, msg);
    }

    private void SetupUiAlarm(long? currentAlarmId)
    {
        tvAlertCloseHelp.Visibility = ViewStates.Gone;
        tvAlertResponseRequest.Visibility = ViewStates.Visible;
        llAlertResponseBtns.Visibility = ViewStates.Visible;

        // An id of zero or less leaves CurrentAlertId unchanged and starts no update loop.
        if (!currentAlarmId.HasValue || currentAlarmId <= 0)
        {
            tvMessage.Text = "Unknown alert reason";
            tvAlertCategoryKey.Visibility = ViewStates.Gone;
            tvAlertCategoryNote.Visibility = ViewStates.Gone;
            return;
        }

        CurrentAlertId = currentAlarmId.Value;

        var newAlertId = currentAlarmId.Value;
        // Read here on the UI thread, because the background task below must not touch views
        // directly.
        var lastIdText = tvLastAlertId?.Text;
        // If the previous alert shown was an incoming-call alert with a different id, its record
        // is linked to the new one. The record lookup then runs off the UI thread, and the views
        // are updated back on it.
        _ = Task.Run(async () =>
        {
            if (!string.IsNullOrEmpty(lastIdText) && long.TryParse(lastIdText, out var oldId) && oldId > 0 && oldId != newAlertId)
            {
                var existing = await _messageBus.InvokeAsync<AlarmRecord?>(new GetAlarmByIdQuery(oldId));
                if (existing != null && existing.Message.Contains(AlarmHelper.IncomingCallAlertMessage, StringComparison.InvariantCultureIgnoreCase))
                {
                    await _messageBus.InvokeAsync(new RefreshCallAlertRecordCommand(oldId, newAlertId));
                }
            }
            if (tvLastAlertId != null)
            {
                RunOnUiThread(() => { if (tvLastAlertId != null) tvLastAlertId.Text = newAlertId.ToString(); });
            }

            var currentAlarmRecord = await _messageBus.InvokeAsync<AlarmRecord?>(new GetAlarmByIdQuery(newAlertId));
            RunOnUiThread(() =>
            {
                var currentAlarmText = SetupAlerUi(currentAlarmId, currentAlarmRecord);
                analytics.PublishInfo("UI with alert activity was correctly setup.",
                    new
                    {
                        CurrentAlarmText = currentAlarmText,
                    });
            });
        });
    }

    private string SetupAlerUi(long? currentAlarmId, AlarmRecord? currentAlarmRecord)
    {
        // A null id resets the current alert to 0, which turns off the reaction events and the
        // distance checks.
        CurrentAlertId = currentAlarmId.GetValueOrDefault();

        string currentAlarmText = currentAlarmRecord?.Message ?? "Unknown alert reason";
        tvMessage.Text = currentAlarmText;

        if (currentAlarmRecord?.Color is int color)
        {
            var categoryColor = new global::Android.Graphics.Color(color);
            tvAlertCategoryKey.SetBackgroundColor(categoryColor);
            tvAlertCategoryNote.SetBackgroundColor(categoryColor);
            llAlertCategoryBg.SetBackgroundColor(categoryColor);
        }

        if (!string.IsNullOrEmpty(currentAlarmRecord?.CategoryKey))
        {
            tvAlertCategoryKey.Text = currentAlarmRecord.CategoryKey;
            tvAlertCategoryKey.Visibility = ViewStates.Visible;

            tvAlertCategoryNote.Text = currentAlarmRecord.CategoryName ?? string.Empty;
            tvAlertCategoryNote.Visibility = ViewStates.Visible;
        }
        else
        {
            tvAlertCategoryKey.Visibility = ViewStates.Gone;
            tvAlertCategoryNote.Visibility = ViewStates.Gone;
        }

        // An alert that already has a reaction hides the answer buttons and shows how to close
        // instead.
        if (currentAlarmRecord != null && currentAlarmRecord.Reaction != AlertReaction.None)
        {
            tvAlertCloseHelp.Visibility = ViewStates.Visible;
            tvAlertResponseRequest.Visibility = ViewStates.Gone;
            llAlertResponseBtns.Visibility = ViewStates.Gone;
            ibClose.SetBackgroundResource(Resource.Drawable.button_ok_shape);
        }

        // Start periodic UI updates
        StartPeriodicUiUpdate(currentAlarmRecord?.Date);

        return currentAlarmText;
    }

    /// <summary>
    /// Only one update loop runs at a time: the previous one is cancelled before a new one starts.
    /// Location permission and station position are read once here and not checked again on each
    /// pass.
    /// </summary>
    private void StartPeriodicUiUpdate(DateTimeOffset? alarmStartDate)
    {
        // Cancel any existing task
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
        _cancellationTokenSource = new CancellationTokenSource();
        var token = _cancellationTokenSource.Token;
        // Reset so a new alert shows its own reached-station status.
        _reachedStationAlready = false;

        var hasLocationPermission = PermissionHelper.HasLocationPermissions(this);
        var isFirestationLocationSet = AlarmHelper.IsFirestationLocationSet(preferenceStore);

        _ = Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    AlarmRecord? currentAlarmRecord = null;
                    // Once the station is reached, the record is no longer queried; only the
                    // elapsed time and distance keep updating.
                    var canCheckAndUpdateDistance = CurrentAlertId > 0 &&
                                hasLocationPermission &&
                                isFirestationLocationSet &&
                                !_reachedStationAlready;

                    if (canCheckAndUpdateDistance)
                    {
                        currentAlarmRecord = await _messageBus.InvokeAsync<AlarmRecord?>(new GetAlarmByIdQuery(CurrentAlertId));
                    }

                    // Update UI on the main thread
                    RunOnUiThread(() =>
                    {
                        // Update "Since Alert" - Elapsed Time
                        if (alarmStartDate.HasValue)
                        {
                            var elapsedTime = AlarmHelper.GetElapsedTimeSince(alarmStartDate.Value);
                            tvAlertSinceAlert.Text = GetString(Resource.String.alert_since_alert, elapsedTime);
                        }
                        // tooltip “Wait for position” není potřeba, tato informace je vidět v MainActivity. Proto zde není.

                        // Update "Distance"
                        if (hasLocationPermission && isFirestationLocationSet)
                        {
                            UpdateDistance();

                            // Update "Reached Station" - Elapsed Time
                            if (canCheckAndUpdateDistance &&
                                currentAlarmRecord != null &&
                                currentAlarmRecord.Id > 0 &&
                                currentAlarmRecord.ReachedStationDate != null)
                            {
                                var reachedStationElapsedTime = AlarmHelper.GetElapsedTimeBetween(currentAlarmRecord.Date, currentAlarmRecord.ReachedStationDate.Value);
                                tvReachedStation.Text = GetString(Resource.String.reached_station, reachedStationElapsedTime);
                                llReachedStationStatus.Visibility = ViewStates.Visible;
                                // Stops further record queries in the loop.
                                _reachedStationAlready = true;
                            }
                        }
                        else
                        {
                            tvAlertCurrentDistance.Visibility = ViewStates.Gone;
                        }
                    });
                }
                catch (Exception ex)
                {
                    analytics.TrackException(ex);
                }

                // Wait for 1 second before the next update
                await Task.Delay(1000);
            }
        });
    }

    private void UpdateDistance()
    {
        // Update distance
        var distanceToStation = preferenceStore.GetValue<float>("PrefsLastKnownDistanceFromBase", 0);
        // 0 and the unknown-distance marker leave the previous text in place.
        if (distanceToStation != 0 && distanceToStation != AlarmHelper.UknownDeviceDistance)
        {
            var distanceString = distanceToStation.ToString();
            tvAlertCurrentDistance.Text = GetString(Resource.String.alert_current_distance, distanceString);
        }
    }

    /// <summary>
    /// Only cancels; the token source is disposed when the next loop starts.
    /// </summary>
    public void StopDistanceUpdate()
    {
        _cancellationTokenSource?.Cancel();
    }

    private void ScheduleAlertScreenAutoClose()
    {
        try
        {
            var autoCloseMinutes = preferenceStore.GetValue<int>("PrefsAlertScreenAutoClose", AlarmHelper.DefaultAlarmScreenAutoCloseTime);
            // Zero or negative values fall back to 3 minutes, which gives 3 * 60 * 1000 = 180000
            // ms below.
            if (autoCloseMinutes <= 0)
            {
                analytics.PublishInfo("Auto close alert screen is undefined - default applied.", new { autoCloseMinutes });
                autoCloseMinutes = 3;
            }

            analytics.PublishInfo("Scheduling auto close of AlertActivity.", new { autoCloseMinutes });

            // OnNewIntent reschedules, so the old timer is removed first to keep a single pending
            // close. On the first call the handler is null and nothing is removed.
            _autoCloseHandler?.RemoveCallbacks(_autoCloseAction!);

            var currentLooper = Guard.GetRequiredValueOfType<global::Android.OS.Looper>(global::Android.OS.Looper.MainLooper ?? global::Android.OS.Looper.MyLooper(), "Looper.MainLooper ?? Looper.MyLooper()");
            _autoCloseHandler = new global::Android.OS.Handler(currentLooper);
            _autoCloseAction = () =>
            {
                // The timer can fire after the screen has already finished.
                if (!IsFinishing && !IsDestroyed)
                {
                    analytics.PublishInfo("Auto closing alert screen after timeout.");
                    RunOnUiThread(() =>
                    {
                        // A timeout closes the screen without bringing the main screen to the
                        // front.
                        CloseAll(canOpenMainApp: false);
                    });
                }
            };
            _autoCloseHandler.PostDelayed(_autoCloseAction, autoCloseMinutes * 60 * 1000L);
        }
        catch (Exception ex)
        {
            analytics.TrackException(ex);
            throw;
        }
    }
}
