/*
 * Drives the app-update part of a settings screen. It binds the version views and two controls,
 * restores the stored opt-out flag for periodic version checks, then fetches the newest available
 * version in the background with a 10-second timeout. The fetched string comes back to the UI
 * thread and is compared for exact equality with the installed package's VersionName. That result
 * picks the icon, its tint, which labels show, and whether the download button and a no-WiFi
 * warning appear. The checkbox writes the same preference key that LoadDataForSection reads, and
 * starts or stops the background version check to match.
 */
using AndroidX.Fragment.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Firebrigade.Core.Enums;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;
using Xamarin.Essentials;
using FirebrigadeSMS.Interfaces;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace FirebrigadeSMS.App.Android.Controllers;

[SupportedOSPlatform("android28.0")]
public class SettingsSectionControllerAppUpdates : BaseSettingsSectionController
{
    private readonly IBackgroundJobManager _backgrounJobManager;
    private readonly IAppVersionControlService _appVersionControlService;
    private ImageView ivHasCurrentVersion;
    private TextView tvAppVersionOk;
    private TextView tvAppVersionOld;
    private TextView tvAppVersionCurrent;
    private TextView tvAppVersionAvailable;
    private TextView tvNoWifiWarning;
    private Button bDownloadNewVersion;
    private CheckBox cbDisablePeriodicAppVersionCheck;
    private readonly View _root;
    private readonly Fragment _fragment;
    private readonly Context _context;
    private readonly FragmentActivity _activity;

    public SettingsSectionControllerAppUpdates(View root, Fragment fragment)
    {
        _root = root ?? throw new ArgumentNullException(nameof(root));
        _fragment = fragment ?? throw new ArgumentNullException(nameof(fragment));
        _context = Guard.GetRequiredValueOfType<Context>(_root.Context);
        _activity = Guard.GetRequiredValueOfType<FragmentActivity>(_fragment.Activity);
        // Both services come from the app-wide container scope; GetRequiredService throws if
        // either is not registered, so the controller cannot exist without them.
        var serviceProvider = App.ContainerScope.ServiceProvider;
        _backgrounJobManager = serviceProvider.GetRequiredService<IBackgroundJobManager>();
        _appVersionControlService = serviceProvider.GetRequiredService<IAppVersionControlService>();
        // Init runs only after the root, fragment, context, activity and both services are
        // assigned, so the overridden section methods, which read these fields, find them set if
        // Init invokes them.
        Init();
    }

    public override void InitUIElements()
    {
        // Each lookup runs only while its field is still null, so repeated calls keep the views
        // bound first and do not search the tree again.
        if(ivHasCurrentVersion == null)
            ivHasCurrentVersion = this._root.FindRequiredViewById<ImageView>(Resource.Id.iv_version_state);
        if(tvAppVersionOk == null)
            tvAppVersionOk = this._root.FindRequiredViewById<TextView>(Resource.Id.tv_app_version_ok);
        if(tvAppVersionOld == null)
            tvAppVersionOld = this._root.FindRequiredViewById<TextView>(Resource.Id.tv_app_version_old);
        if(tvAppVersionCurrent == null)
            tvAppVersionCurrent = this._root.FindRequiredViewById<TextView>(Resource.Id.tv_app_version_current);
        if(tvAppVersionAvailable == null)
            tvAppVersionAvailable = this._root.FindRequiredViewById<TextView>(Resource.Id.tv_app_version_available);
        if(tvNoWifiWarning == null)
            tvNoWifiWarning = this._root.FindRequiredViewById<TextView>(Resource.Id.tv_no_wifi_warning);
        if(bDownloadNewVersion == null)
            bDownloadNewVersion = this._root.FindRequiredViewById<Button>(Resource.Id.b_settings_download_new);
        if(cbDisablePeriodicAppVersionCheck == null)
            cbDisablePeriodicAppVersionCheck = this._root.FindRequiredViewById<CheckBox>(Resource.Id.cb_disable_periodic_app_version_check);

    }
    public override void LoadDataForSection()
    {
        // The stored flag defaults to false, so a fresh install shows the box unchecked.
        var isSwitchChecked = _preferences.GetValue<bool>("PrefsDisablePeriodicAutoAppVersionCheck", false);
        cbDisablePeriodicAppVersionCheck.Checked = isSwitchChecked;
        // The version fetch runs on a worker task so the network call does not block the caller;
        // LoadDataForSection returns before the result arrives.
        Task.Run(async () =>
        {
            await GetAppVersionAndUpdateUi();
        });
    }

    public override void RegisterListeners()
    {
        // Prevents subscribing the handlers a second time, which would make each click or toggle
        // run twice.
        if (ListenersRegistered) return;

        bDownloadNewVersion.Click += async (a, b) =>
        {
            try
            {
                // If no browser can be launched, the exception is tracked and a toast tells the
                // user, instead of escaping the async click handler.
                await Browser.OpenAsync("https://app-downloads.example/Aplication", BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
                DialogHelper.ShowToastMessage(_activity, Resource.String.message_no_browser_available);
            }                
        };

        cbDisablePeriodicAppVersionCheck.CheckedChange += (v, arg) =>
        {
            var ischecked = arg.IsChecked;
            // The choice is saved first; checked then stops the background version check and
            // unchecked starts it, so the preference and the job stay in step.
            _preferences.SetValue("PrefsDisablePeriodicAutoAppVersionCheck", ischecked);
            if(ischecked)
            {
                _backgrounJobManager.StopVersionCheck();
            }
            else
            {
                _backgrounJobManager.StartVersionCheck();
            }
        };
    }

    private async Task GetAppVersionAndUpdateUi()
    {
        // Gives the version service 10 seconds; a null or empty result is treated below as having
        // no connection.
        var availableVersion = await this._appVersionControlService.GetAvailableAppVersionAsync(this._context,
                                                        timeout: 10);

        // Views may only be touched on the UI thread, so the comparison and view updates are
        // marshalled back through the activity.
        _activity.RunOnUiThread(() => CheckCurrentAppVersion(availableVersion));
    }

    /// <summary>
    /// Example: installed 1.4.0 and available 1.4.0 give Current, with a green tint, the
    /// new-version icon and only the up-to-date label. Installed 1.4.0 and available 1.5.0 give
    /// MayaBeOld, with a red tint, the old-version label, the download button and the WiFi check.
    /// </summary>
    private void CheckCurrentAppVersion(string availableVersion)
    {
        // we don't have internet
        if (string.IsNullOrEmpty(availableVersion))
        {
            // With nothing fetched, both version lines are hidden and the icon, labels and button
            // keep whatever state they had.
            ChangeVersionState(gone: true);
        }
        else
        {
            var _state = VersionState.Unknown;
            if(availableVersion != null)
            {
                // The installed VersionName is read from the package manager. The comparison is an
                // exact, case-sensitive string match, so "1.5" and "1.5.0" count as different, and
                // a null VersionName counts as not current.
                string currentVersion = Guard.GetRequiredValueOfType<PackageManager>(_context.PackageManager).GetPackageInfo(_context.PackageName, 0)?.VersionName;
                bool actLastVersion = currentVersion?.Equals(availableVersion) ?? false;
                // The installed-version line is shown whenever a version was fetched, whatever the
                // comparison result.
                ChangeVersionState(gone: false, text: _context.GetString(Resource.String.txt_current_version) + " " + currentVersion, isCurrent: true);
                _state = actLastVersion ? VersionState.Current : VersionState.MayaBeOld;
            }            

            // Only Current gets the new-version icon; the tint switch maps MayaBeOld to red,
            // Current to green and anything else to black.
            var VersionStateImageId = _state == VersionState.Current ? Resource.Drawable.ic_noun_app_new_version : Resource.Drawable.ic_noun_app_version;

            int VersionStateImageColorId;
            switch (_state)
            {
                case VersionState.MayaBeOld:
                    VersionStateImageColorId = Resource.Color.red;
                    break;
                case VersionState.Current:
                    VersionStateImageColorId = Resource.Color.green4;
                    break;
                default:
                    VersionStateImageColorId = Resource.Color.black;
                    break;
            }

            ivHasCurrentVersion.SetImageResource(VersionStateImageId);                
            // ContextCompat resolves the colour resource to an ARGB int, which is wrapped in a
            // Color to tint the icon.
            ivHasCurrentVersion.SetColorFilter(new Color(AndroidX.Core.Content.ContextCompat.GetColor(this._activity, VersionStateImageColorId)));

            if (_state == VersionState.MayaBeOld)
            {
                ChangeVersionState(gone: false, text: _context.GetString(Resource.String.txt_latest_version) + " " + availableVersion, isCurrent: false);

                tvAppVersionOk.Visibility = ViewStates.Gone;
                tvAppVersionOld.Visibility = ViewStates.Visible;
                bDownloadNewVersion.Visibility = ViewStates.Visible;

                // The warning appears only when no active connection profile is WiFi, and it is
                // evaluated once here; later connectivity changes do not update it.
                if (Xamarin.Essentials.Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                    tvNoWifiWarning.Visibility = ViewStates.Gone;
                }
                else
                {
                    tvNoWifiWarning.Visibility = ViewStates.Visible;
                }
            }
            else
            {
                // Both non-old states show the OK label, with different wording for Unknown and
                // Current, and hide everything tied to downloading.
                if (_state == VersionState.Unknown) { tvAppVersionOk.Text = _context.GetString(Resource.String.txt_latest_unknow); }
                else { tvAppVersionOk.Text = _context.GetString(Resource.String.txt_latest_current); }

                tvAppVersionOk.Visibility = ViewStates.Visible;
                tvAppVersionOld.Visibility = ViewStates.Gone;
                tvNoWifiWarning.Visibility = ViewStates.Gone;
                bDownloadNewVersion.Visibility = ViewStates.Gone;
            }
        }
    }

    /// <summary>
    /// Shows or hides the two version text lines: gone hides both, otherwise isCurrent chooses
    /// which line gets the text and becomes visible, leaving the other line untouched. The work is
    /// posted through RunOnUiThread, so it can be called from any thread.
    /// </summary>
    private void ChangeVersionState(bool gone, string? text = null, bool isCurrent = false)
    {
        _activity.RunOnUiThread(() =>
        {
            if (gone)
            {
                tvAppVersionCurrent.Visibility = ViewStates.Gone;
                tvAppVersionAvailable.Visibility = ViewStates.Gone;
            }
            else
            {
                if (isCurrent)
                {
                    tvAppVersionCurrent.Text = text;
                    tvAppVersionCurrent.Visibility = ViewStates.Visible;
                }
                else
                {
                    tvAppVersionAvailable.Text = text;
                    tvAppVersionAvailable.Visibility = ViewStates.Visible;
                }
            }
        });
    }
}
