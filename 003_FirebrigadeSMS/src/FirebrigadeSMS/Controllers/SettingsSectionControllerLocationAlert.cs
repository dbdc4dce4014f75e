/*
 * Backs the location-alert part of a settings screen: it finds the section's views, fills them
 * from stored preferences, and writes user changes straight back to the same preference keys. The
 * constructor resolves the location and loader services from the app container and then calls the
 * base controller's Init. Current-location lookup runs off the UI thread under a loader, and the
 * view updates in LoadLocationDetailsAsync are sent back through RunOnUiThread. The station
 * position is kept as two doubles where NaN means not set, while the maximum distance is an
 * integer edited through a number picker dialog.
 */
using FirebrigadeSMS.Interfaces;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using FirebrigadeSMS.App.Android.Fragments;
using FirebrigadeSMS.Fragments;
using FirebrigadeSMS.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace FirebrigadeSMS.App.Android.Controllers;

/// <summary>
/// Controller for location-based alert settings
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("android28.0")]
public class SettingsSectionControllerLocationAlert : BaseSettingsSectionController
{
    private readonly ILocationService _locationService;
    private ILoaderService _loaderService;
    private readonly View _root;
    private readonly Fragment _fragment;
    private readonly Context _context;

    private readonly FragmentActivity _activity;
    
    private TextView tvLocationPermissionWarning;
    private TextView tvStationNotSetWarning;
    private TextView tvCurrentLocation;
    private TextView tvDistanceFromStation;
    private Button bSelectStationLocation;
    private TextView tvStationLocation;
    private CheckBox cbEnableDistanceCheck;
    private CheckBox cbStopAlarmAtStation;
    private TextView tvMaxDistanceValue;
    private Button bSelectMaxDistance;
    private Button bUpdateCurrentLocation;

    public SettingsSectionControllerLocationAlert(View root, Fragment fragment)
    {
        // Null arguments fail here at once; the view's Context and the fragment's hosting activity
        // are then passed through Guard to get them as Context and FragmentActivity.
        _root = root ?? throw new ArgumentNullException(nameof(root));
        _fragment = fragment ?? throw new ArgumentNullException(nameof(fragment));
        _context = Guard.GetRequiredValueOfType<Context>(_root.Context);
        _activity = Guard.GetRequiredValueOfType<FragmentActivity>(_fragment.Activity);

        // Services come from the app-wide container scope rather than from constructor parameters.
        var serviceProvider = App.ContainerScope.ServiceProvider;
        _locationService = serviceProvider.GetRequiredService<ILocationService>();
        _loaderService = serviceProvider.GetRequiredService<ILoaderService>();

        // Init is called only after every field above has been assigned, so anything it triggers
        // can use _root, _context and the services.
        Init();
    }

    public override void InitUIElements()
    {
        // The ??= lookups make a repeated call keep the views already found and look up only those
        // still null.
        tvLocationPermissionWarning ??= _root.FindRequiredViewById<TextView>(Resource.Id.tv_location_permission_warning);
        tvStationNotSetWarning ??= _root.FindRequiredViewById<TextView>(Resource.Id.tv_station_not_set_warning);
        tvCurrentLocation ??= _root.FindRequiredViewById<TextView>(Resource.Id.tv_current_location);
        tvDistanceFromStation ??= _root.FindRequiredViewById<TextView>(Resource.Id.tv_distance_from_station);
        bSelectStationLocation ??= _root.FindRequiredViewById<Button>(Resource.Id.b_select_station_location);
        tvStationLocation ??= _root.FindRequiredViewById<TextView>(Resource.Id.tv_station_location);
        cbEnableDistanceCheck ??= _root.FindRequiredViewById<CheckBox>(Resource.Id.cb_enable_distance_check);
        cbStopAlarmAtStation ??= _root.FindRequiredViewById<CheckBox>(Resource.Id.cb_stop_alarm_at_station);
        tvMaxDistanceValue ??= _root.FindRequiredViewById<TextView>(Resource.Id.tv_max_distance_value);
        bUpdateCurrentLocation ??= _root.FindRequiredViewById<Button>(Resource.Id.b_update_location);
        bSelectMaxDistance ??= _root.FindRequiredViewById<Button>(Resource.Id.b_select_max_distance);
    }

    public override void LoadDataForSection()
    {
        LoadCurrentLocationData();
    }

    public override void RegisterListeners()
    {
        // Returns early once ListenersRegistered is true, so handlers are not attached a second
        // time; a second set would repeat every preference write and open dialogs twice.
        if (ListenersRegistered) return;

        bSelectStationLocation.Click += (_, _) =>
        {
            // NaN is the default for a missing coordinate; a LatLng is built only when both values
            // are real numbers, otherwise the dialog gets null.
            double latitude = _preferences.GetValue<double>("PrefsFirestationLat", double.NaN);
            double longitude = _preferences.GetValue<double>("PrefsFirestationLng", double.NaN);
            LatLng stationLocation = !double.IsNaN(latitude) && !double.IsNaN(longitude) 
                ? new LatLng(latitude, longitude) 
                : null;
            
            // Get current alert max direction setting
            int alertMaxDirection = GetAlarmMaxDirection();
            
            var dialog = new StationLocationDialogFragment(stationLocation, alertMaxDirection);
            dialog.OnLocationSelected += (latLng) =>
            {
                // The label is rounded to five decimals with the current culture, e.g. 48.123456
                // shows as 48.12346, while the full-precision values are stored.
                string text = $"{latLng.Latitude:F5}, {latLng.Longitude:F5}";
                tvStationLocation.Text = _context.GetString(Resource.String.station_location_label_value, text);
                _preferences.SetValue("PrefsFirestationLat", latLng.Latitude);
                _preferences.SetValue("PrefsFirestationLng", latLng.Longitude);
            };
            // The station dialog uses this fragment's ChildFragmentManager, whereas the number
            // picker below uses the activity's SupportFragmentManager.
            dialog.Show(_fragment.ChildFragmentManager, "station_location_dialog");
        };

        bUpdateCurrentLocation.Click += (_, _) =>
        {
            LoadCurrentLocationData();
        };

        bSelectMaxDistance.Click += (_, _) =>
        {
            AlarmMaxDirectionNumberPicker();
        };

        cbEnableDistanceCheck.CheckedChange += (_, arg) =>
        {
            // Setting Checked in LoadCurrentLocationData also raises this event once listeners
            // exist, which writes back the value just read.
            _preferences.SetValue("PrefsEnableDistanceCheckForAlert", arg.IsChecked);
        };

        cbStopAlarmAtStation.CheckedChange += (_, arg) =>
        {
            _preferences.SetValue("PrefsStopActiveAlarmAtStation", arg.IsChecked);
        };
    }

    private void LoadCurrentLocationData()
    {
        // Labels are reset to their default strings before the asynchronous lookup, so an earlier
        // location or distance is not left on screen while loading.
        UpdateAlarmMaxDirectionButton();

        tvCurrentLocation.Text = _context.GetString(Resource.String.current_location_default);
        tvDistanceFromStation.Text = _context.GetString(Resource.String.current_distance_default);
        tvStationLocation.Text = _context.GetString(Resource.String.station_location_default);
        tvMaxDistanceValue.Text = _context.GetString(Resource.String.max_distance_default);

        // Load location distance checking settings
        bool enableDistanceCheck = _preferences.GetValue<bool>("PrefsEnableDistanceCheckForAlert", false);
        cbEnableDistanceCheck.Checked = enableDistanceCheck;
        
        bool stopAlarmAtStation = _preferences.GetValue<bool>("PrefsStopActiveAlarmAtStation", false);
        cbStopAlarmAtStation.Checked = stopAlarmAtStation;

        // Always run location retrieval with loader display
        Task.Run(async () => await _loaderService.RunWithLoaderAsync(_activity, async () =>
        {
            try
            {
                await LoadLocationDetailsAsync();
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
                DialogHelper.ShowToastMessage(_activity, "Fail load location.");
            }
        }, 15));
            
    }

    private int GetAlarmMaxDirection()
    {
        // A missing preference falls back to AlarmHelper.DefaultAlarmMaxDirection.
        return _preferences.GetValue<int>("PrefsAlertMaxDirection", AlarmHelper.DefaultAlarmMaxDirection);
    }

    private void SetAlarmMaxDirection(int km)
    {
        _preferences.SetValue("PrefsAlertMaxDirection", km);
    }

    private async Task LoadLocationDetailsAsync()
    {
        // Without location permission the warning is shown, permissions are requested and the
        // method returns, leaving the default texts; pressing the update button later runs the
        // check again.
        if (!PermissionHelper.HasLocationPermissions(_context))
        {
            _activity.RunOnUiThread(() => tvLocationPermissionWarning.Visibility = ViewStates.Visible);
            PermissionHelper.RequestLocationPermissions(_activity);
            return;
        }

        // A null result leaves the current-location and distance texts at their defaults.
        var result = await _locationService.GetCurrentLocationInfoAsync();

        _activity.RunOnUiThread(() =>
        {
            tvLocationPermissionWarning.Visibility = ViewStates.Gone;

            if (result != null)
            {
                // Each field is set only when non-empty, so a partial result updates one label and
                // keeps the default text in the other.
                if (!string.IsNullOrEmpty(result.CurrentLocation))
                {
                    var text = _context.GetString(Resource.String.current_location_value, result.CurrentLocation);
                    tvCurrentLocation.Text = text;
                }

                if (!string.IsNullOrEmpty(result.CurrentDistanceFromStation))
                {
                    tvDistanceFromStation.Text = _context.GetString(Resource.String.current_distance_value, result.CurrentDistanceFromStation);
                }
            }

            // Retrieve station location from preferences
            double savedStationLat = _preferences.GetValue<double>("PrefsFirestationLat", double.NaN);
            double savedStationLng = _preferences.GetValue<double>("PrefsFirestationLng", double.NaN);

            // The station is read again from preferences here, so a position picked in the station
            // dialog is shown after the next load.
            if (!double.IsNaN(savedStationLat) && !double.IsNaN(savedStationLng))
            {
                tvStationNotSetWarning.Visibility = ViewStates.Gone;
                string stationLocationText = $"{savedStationLat:F5}, {savedStationLng:F5}";
                tvStationLocation.Text = _context.GetString(Resource.String.station_location_label_value, stationLocationText);
            }
            else
            {
                tvStationNotSetWarning.Visibility = ViewStates.Visible;
            }
        });
    }

    private void UpdateAlarmMaxDirectionButton()
    {
        int currentValue = GetAlarmMaxDirection();
        // Shows the stored value, a space and the unit string, e.g. a stored 10 becomes "10 "
        // followed by the unit text.
        bSelectMaxDistance.Text = $"{currentValue} {_context.GetString(Resource.String.max_distance_unit)}";
    }

    private void AlarmMaxDirectionNumberPicker()
    {
        try
        {
            var numberPicker = new NumberPickerFragment()
            {
                UnitDescription = _context.GetString(Resource.String.max_distance_unit),
                AfterChange = (val) =>
                {
                    // The value is saved first so the button refresh, which reads preferences,
                    // shows the new number.
                    SetAlarmMaxDirection(val);
                    UpdateAlarmMaxDirectionButton();
                }
            };
            // The picker starts at the stored value and cannot go below 1.
            numberPicker.SetMinValue(1);
            numberPicker.SetInitVal(GetAlarmMaxDirection());
            numberPicker.Show(_activity.SupportFragmentManager, "NumberPicker");
        }
        catch (Exception ex)
        {
            // The exception is tracked and then rethrown, so the click that opened the picker
            // still fails visibly.
            _analytics.TrackException(ex);
            throw;
        }
    }
}
