/*
 * Drives the general part of a settings screen. It binds views for resource readings, the client
 * e-mail and base unit buttons, the unsynced-log counter, a manual send button and a checkbox that
 * disables automatic log sending. LoadDataForSection fills these from the runtime metrics
 * provider, stored preferences and the log store, and RegisterListeners wires the controls once.
 * The e-mail and base unit buttons open a string picker whose result is saved to preferences and
 * echoed back onto the button. The send button runs a log dispatch bounded at two minutes, shows a
 * rotating progress caption, and ends with a toast reporting success, timeout or failure.
 */
using AndroidX.Fragment.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.Fragments;
using FirebrigadeSMS.Interfaces;
using FirebrigadeSMS.Models;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;
using System;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace FirebrigadeSMS.App.Android.Controllers;

[SupportedOSPlatform("android28.0")]
public class SettingsSectionControllerGeneral : BaseSettingsSectionController
{
    private readonly IBackgroundJobManager _backgrounJobManager;
    private readonly ILogsStore _logsStore;
    private readonly IRuntimeMetricsProvider _runtimeMetricsProvider;
    private TextView tvAppResCpu;
    private TextView tvAppResBat;
    private Button bClientEmail;
    private Button bClientBaseUnit;
    private TextView tvNumberOfUnsyncedLogs;
    private Button bSendLogs;
    private CheckBox cbDisableAutoLogSending;
    private readonly View _root;
    private readonly Fragment _fragment;
    private readonly Context _context;

    public SettingsSectionControllerGeneral(View root, Fragment fragment)
    {
        _root = root ?? throw new ArgumentNullException(nameof(root));
        _fragment = fragment ?? throw new ArgumentNullException(nameof(fragment));
        _context = Guard.GetRequiredValueOfType<Context>(_root.Context);
        var serviceProvider = App.ContainerScope.ServiceProvider;
        _backgrounJobManager = serviceProvider.GetRequiredService<IBackgroundJobManager>();
        _logsStore = serviceProvider.GetRequiredService<ILogsStore>();
        _runtimeMetricsProvider = serviceProvider.GetRequiredService<IRuntimeMetricsProvider>();
        // Init is called last, so every dependency and view field the overridden section methods
        // read is already assigned if Init invokes them.
        Init();
    }

    public override void InitUIElements()
    {
        // Every lookup is skipped once its field is set, keeping the first bound view on later
        // calls.
        if(tvAppResCpu == null)
            tvAppResCpu = this._root.FindRequiredViewById<TextView>(Resource.Id.tv_app_resources_cpu);
        if(tvAppResBat == null)
            tvAppResBat = this._root.FindRequiredViewById<TextView>(Resource.Id.tv_app_resources_bat);
        if(bClientEmail == null)
            bClientEmail = this._root.FindRequiredViewById<Button>(Resource.Id.b_settings_client_email);
        if(bClientBaseUnit == null)
            bClientBaseUnit = this._root.FindRequiredViewById<Button>(Resource.Id.b_settings_client_base_unit);
        if(tvNumberOfUnsyncedLogs == null)
            tvNumberOfUnsyncedLogs = this._root.FindRequiredViewById<TextView>(Resource.Id.tv_settings_unsyncedLogs);
        if(bSendLogs == null)
            bSendLogs = this._root.FindRequiredViewById<Button>(Resource.Id.b_settings_send_logs);
        if(cbDisableAutoLogSending == null)
            cbDisableAutoLogSending = this._root.FindRequiredViewById<CheckBox>(Resource.Id.cb_disable_auto_log_sending);

    }

    public override void LoadDataForSection()
    {   
        CheckAppResources();
        UpdateClientTextBtnText();
        UpdateClientBaseUnitTextBtnText();        
        RefreshNumberOfUnsyncedLogs();
        // The listener returns early while Initializing is true, so if this assignment runs during
        // initialisation it does not start or stop the background job.
        var isSwitchChecked = _preferences.GetValue<bool>("PrefsDisableAutoLogSending", false);
        cbDisableAutoLogSending.Checked = isSwitchChecked;
    }

    public override void RegisterListeners()
    {
        // Stops handlers from being attached twice, which would run each action once per
        // subscription.
        if (ListenersRegistered) return;

        cbDisableAutoLogSending.CheckedChange += (v, arg) =>
        {
            if (Initializing) return;

            var ischecked = arg.IsChecked;
            _preferences.SetValue("PrefsDisableAutoLogSending", ischecked);
            // The choice is saved first; checked then stops the background log dispatch and
            // unchecked starts it.
            if (ischecked)
            {
                _backgrounJobManager.StopLogDispatch();
            }
            else
            {
                _backgrounJobManager.StartLogDispatch();
            }
        };

        bClientBaseUnit.Click += (s, e) => { OpenSetClientBaseUnitModal(); };
        bClientEmail.Click += (s, e) => { OpenSetClientEmailModal(); };

        bSendLogs.Click += async (s, e) =>
        {
            // The button is disabled for the whole run so a second tap cannot start a parallel
            // dispatch, and its caption is kept to be restored afterwards.
            bSendLogs.Enabled = false;
            var originalText = bSendLogs.Text;
            // The caption loop has its own two-minute token, which is cancelled in finally, so the
            // animation stops as soon as the dispatch ends, even if that is earlier.
            var ctsLoader = new CancellationTokenSource(TimeSpan.FromMinutes(2));
            var progressToken = ctsLoader.Token;
            // Starts as success and is overwritten by the timeout or error branches.
            var resultMessage = Resource.String.text_logs_send_success;

            var loaderTask = Task.Run(async () =>
            {
                var loadingSteps = new[]
                {
                    _context.GetString(Resource.String.text_logs_send_title),
                    _context.GetString(Resource.String.text_logs_send_subtitle),
                    _context.GetString(Resource.String.text_logs_send_description)
                };

                // Rotates the three captions every 500 ms, so i = 0, 1, 2, 3 shows title,
                // subtitle, description, then title again, and refreshes the counter on each tick.
                // Cancellation makes Task.Delay throw, which ends the loop.
                var i = 0;
                while (!progressToken.IsCancellationRequested)
                {
                    _root.Post(() => bSendLogs.Text = loadingSteps[i % loadingSteps.Length]);
                    RefreshNumberOfUnsyncedLogs();
                    await Task.Delay(500, progressToken);
                    i++;
                }
            }, progressToken);

            try
            {
                // If the token has fired by the time the dispatch returns without throwing, the
                // run is still reported as a timeout rather than a success.
                using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(2));
                var logSyncService = App.ContainerScope.ServiceProvider.GetRequiredService<ILogSyncService>();
                await logSyncService.DispatchLogsAsync(cts.Token, TimeSpan.FromMinutes(2));
                if (cts.IsCancellationRequested)
                {
                    resultMessage = Resource.String.text_logs_send_timeout;
                    _analytics.PublishInfo("Manual log synchronization timed out.");
                }
                else
                {
                    RefreshNumberOfUnsyncedLogs();
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled dispatch is reported as a timeout, not as an error.
                resultMessage = Resource.String.text_logs_send_timeout;
                _analytics.PublishInfo("Manual log synchronization timed out.");
            }
            catch (Exception ex)
            {
                // Any other failure selects the error message and is published with its exception.
                resultMessage = Resource.String.text_logs_send_error;
                _analytics.PublishError(ex, "Manual log synchronization failed.");
            }
            finally
            {
                // Stops the caption loop before awaiting it; the empty catch absorbs the
                // cancellation the loop ends with, so restoring the button and the toast still
                // happen.
                ctsLoader.Cancel();

                try
                {
                    await loaderTask;
                }
                catch
                {
                }

                // Posted to the view so the restore runs on the UI thread after any caption
                // updates already queued by the loop.
                _root.Post(() =>
                {
                    bSendLogs.Text = originalText;
                    bSendLogs.Enabled = true;
                });

                DialogHelper.ShowToastMessage(_context, resultMessage);
            }
        };
    }

    /// <summary>
    /// Shows a picker prefilled with the stored base unit; AfterChange saves the new value and
    /// refreshes the button text.
    /// </summary>
    private void OpenSetClientBaseUnitModal()
    {
        var stringPicker = new StringPickerFragment
        {
            PickerAttrName = _context.GetString(Resource.String.txt_client_base_unit_name),
            PickerAttrDesc = _context.GetString(Resource.String.txt_client_base_unit_desc),
            AttributeOriginalValue = GetClientBaseUnit(),
            AfterChange = (string val) =>
            {
                SetClientBaseUnit(val);
            }
        };
        
        // If the fragment is no longer attached to an activity, no picker is shown.
        var activity = _fragment.Activity;
        if (activity != null)
            stringPicker.Show(activity.SupportFragmentManager, "StringPicker");
    }

    private string GetClientBaseUnit()
    {
        // A missing preference yields an empty string, which the button text logic replaces with a
        // placeholder.
        return _preferences.GetValue<string>("PrefsClientBaseUnit", string.Empty);
    }

    private void SetClientBaseUnit(string newClientBaseUnit)
    {
        _preferences.SetValue("PrefsClientBaseUnit", newClientBaseUnit);
        UpdateClientBaseUnitTextBtnText();
    }

    /// <summary>
    /// An empty stored value shows a placeholder resource text instead, so the button is not left
    /// blank.
    /// </summary>
    private void UpdateClientBaseUnitTextBtnText()
    {
        var clientBaseUnit = GetClientBaseUnit();

        if(string.IsNullOrEmpty(clientBaseUnit))
        {
            clientBaseUnit = _context.GetString(Resource.String.txt_client_base_unit_missing);
        }

        bClientBaseUnit.Text = clientBaseUnit;
    }

    /// <summary>
    /// Same flow as the base unit picker, but it reads and writes the client_email key.
    /// </summary>
    private void OpenSetClientEmailModal()
    {
        var stringPicker = new StringPickerFragment
        {
            PickerAttrName = _context.GetString(Resource.String.txt_client_email_name),
            PickerAttrDesc = _context.GetString(Resource.String.txt_client_email_desc),
            AttributeOriginalValue = GetClientEmail(),
            AfterChange = (string val) =>
            {
                SetClientEmail(val);
            }
        };

        var activity = _fragment.Activity;
        if (activity != null)
            stringPicker.Show(activity.SupportFragmentManager, "StringPicker");
    }

    private string GetClientEmail()
    {
        return _preferences.GetValue<string>("client_email", string.Empty);
    }

    private void SetClientEmail(string newClientEmail)
    {
        _preferences.SetValue("client_email", newClientEmail);
        UpdateClientTextBtnText();

        // Only a non-empty address is sent as an analytics event; saving an empty value updates
        // the button and sends nothing.
        if (!string.IsNullOrEmpty(newClientEmail))
        {
            _analytics.TrackEvent("SetClientEmail", "AppMetadata", newClientEmail);
        }
    }

    private void UpdateClientTextBtnText()
    {
        var clientEmail = GetClientEmail();
                
        if(string.IsNullOrEmpty(clientEmail))
        {
            clientEmail = _context.GetString(Resource.String.txt_client_email_missing);
        }

        bClientEmail.Text = clientEmail;
    }
    
    /// <summary>
    /// Shows the label with 0 at once, then counts undispatched logs on a worker task and posts the
    /// real figure; for example, 7 pending gives the label followed by " 7". On failure the
    /// exception is only tracked and 0 stays displayed.
    /// </summary>
    private void RefreshNumberOfUnsyncedLogs()
    {
        var label = _context.GetString(Resource.String.txt_unsynchronized_num);
        _root.Post(() => tvNumberOfUnsyncedLogs.Text = label + " 0");
        Task.Run(async () =>
        {
            try
            {
                var count = await _logsStore.GetUndispatchedCountAsync();
                var uiInfoMessage = $"{label} {count}";
                _root.Post(() => tvNumberOfUnsyncedLogs.Text = uiInfoMessage);
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex,
                    message: "Failed to load unsynchronized log count.");
            }
        });
    }

    /// <summary>
    /// Fills the CPU and battery texts from the metrics provider. A null stats object or an empty
    /// battery string keeps the previous text, and any exception is tracked so loading the rest of
    /// the section continues.
    /// </summary>
    private void CheckAppResources()
    {
        try
        {
            var stats = _runtimeMetricsProvider.GetAppResourceStats();
            if (stats != null)
            {
                tvAppResCpu.Text = stats.ToString();
                // PostInvalidate requests a redraw and may be called from any thread.
                tvAppResCpu.PostInvalidate();
            }

            var batteryUsage = _runtimeMetricsProvider.GetBatteryUsage();
            if (!string.IsNullOrEmpty(batteryUsage))
            {
                tvAppResBat.Text = batteryUsage;
                tvAppResBat.PostInvalidate();
            }
        }
        catch (Exception ex)
        {
            _analytics.TrackException(ex);
        }
    }
    
}
