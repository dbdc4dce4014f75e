/*
 * Shows a dialog with a Google map where the user picks a fire station's location, optionally
 * starting from a known point with an alert radius drawn around it. OnCreateView inflates the
 * layout, embeds a SupportMapFragment and wires the Save and Cancel buttons. OnMapReady later
 * receives the map, centres it, places the initial marker and handles taps. Each tap replaces
 * _selectedLocation, and Save passes that value to OnLocationSelected and then closes the dialog.
 */
using Android.Gms.Common;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Firebrigade.Core.Helpers;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.Fragments;

[SupportedOSPlatform("android28.0")]
public class StationLocationDialogFragment : DialogFragment, IOnMapReadyCallback
{
    private GoogleMap? _map;
    /// <summary>
    /// Null until the user taps the map or an initial location is shown; Save refuses to close
    /// while it is null.
    /// </summary>
    private LatLng? _selectedLocation;
    private LatLng? _initialLocation;
    /// <summary>
    /// Radius in kilometres, converted to metres when the circle is drawn; null means no circle is
    /// drawn.
    /// </summary>
    private int? _alertRange;
    public Action<LatLng>? OnLocationSelected;

    public StationLocationDialogFragment(LatLng? initialLocation = null, int? alertRange = null)
    {
        _initialLocation = initialLocation;
        _alertRange = alertRange;
    }

    public override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        SetStyle(StyleNormal, Resource.Style.Widget_App_Dialog);
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        Dialog!.SetTitle(Resources.GetString(Resource.String.settings_section_location_select_map));
        var viewCandidate = inflater.Inflate(Resource.Layout.fragment_station_location_dialog, container, false);
        var view = viewCandidate.GuardAgainstNull(nameof(viewCandidate));

        var mapFragment = SupportMapFragment.NewInstance();
        ChildFragmentManager.BeginTransaction()
            .Replace(Resource.Id.map, mapFragment)
            .Commit();
        // Runs the replace immediately so the map fragment is attached before GetMapAsync is
        // called on it.
        ChildFragmentManager.ExecutePendingTransactions();
        mapFragment.GetMapAsync(this);

        var saveButton = view.FindViewById<Button>(Resource.Id.submitButton);
        saveButton.Click += (s, e) =>
        {
            if (_selectedLocation != null)
            {
                OnLocationSelected?.Invoke(_selectedLocation);
                Dismiss();
            }
            else
            {
                DialogHelper.ShowToastMessage(this.Context.GuardAgainstNull(), Resource.String.select_location_on_map);
            }
        };

        var cancelButton = view.FindViewById<Button>(Resource.Id.cancelButton);
        cancelButton.Click += (s, e) => Dismiss();

        return view;
    }

    public void OnMapReady(GoogleMap googleMap)
    {
        Android.Util.Log.Info("MapDebug", "OnMapReady: GoogleMap instance received.");
        _map = googleMap;
        _map.UiSettings.ZoomControlsEnabled = true;
        _map.UiSettings.MyLocationButtonEnabled = true;

        _map.MyLocationEnabled = true;

        // Diagnostics: Check Google Play Services
        int gmsStatus = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this.Context!);
        // On failure the method returns before the camera move, the initial marker and the tap
        // handler are set up, so no point can be picked on the map.
        if (gmsStatus != ConnectionResult.Success)
        {
            var error = GoogleApiAvailability.Instance.GetErrorString(gmsStatus);
            Android.Util.Log.Error("MapDebug", "Google Play Services error: " + error);
            Toast.MakeText(this.Context, "Google Play Services error: " + error, ToastLength.Long)?.Show();
            return;
        }
        Android.Util.Log.Info("MapDebug", "Google Play Services available and functional.");

        _map.SetOnMapLoadedCallback(new MapLoadedCallback());

        // Without an initial location the camera goes to a fixed default coordinate at zoom 13 and
        // nothing is preselected.
        LatLng targetLocation = _initialLocation ?? new LatLng(49.75, 15.5);
        var cameraUpdate = CameraUpdateFactory.NewLatLngZoom(targetLocation, 13);
        _map.MoveCamera(cameraUpdate);
        Android.Util.Log.Info("MapDebug", $"Map camera moved to: {targetLocation.Latitude}, {targetLocation.Longitude}");

        if (_initialLocation != null)
        {
            _map.AddMarker(new MarkerOptions().SetPosition(_initialLocation).SetTitle("Fire station"));
            // Preselecting the initial point lets Save succeed without any tap.
            _selectedLocation = _initialLocation;
            DisplayAlertRange(_initialLocation);
        }

        _map.MapClick += (s, e) =>
        {
            _selectedLocation = e.Point;
            // Clear removes the previous marker and circle, so after each tap exactly one marker
            // and at most one circle are shown.
            _map!.Clear();
            _map.AddMarker(new MarkerOptions().SetPosition(e.Point).SetTitle("Selected location"));
            DisplayAlertRange(_selectedLocation);
        };
    }

    // Diagnostic callback for map load events
    private class MapLoadedCallback : Java.Lang.Object, GoogleMap.IOnMapLoadedCallback
    {
        public void OnMapLoaded()
        {
            Android.Util.Log.Info("MapDebug", "Map successfully loaded.");
            Toast.MakeText(Android.App.Application.Context, "Map loaded OK", ToastLength.Short)?.Show();
        }
    }

    private void DisplayAlertRange(LatLng centerLocation)
    {
        if (_map != null && _alertRange.HasValue)
        {
            // Example: an alert range of 5 gives a 5000 m radius; the fill is red with alpha 50 of
            // 255, so the map stays visible underneath.
            var circleOptions = new CircleOptions()
                .InvokeCenter(centerLocation)
                .InvokeRadius(_alertRange.Value * 1000)
                .InvokeStrokeColor(Android.Graphics.Color.Red)
                .InvokeFillColor(Android.Graphics.Color.Argb(50, 255, 0, 0))
                .InvokeStrokeWidth(2);
            _map.AddCircle(circleOptions);
        }
    }
}
