// Stands in for Android.Gms.Maps (+ Model): a map that keeps its camera, markers and circles; the host's `pick <lat> <lng>` taps it.
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Maps
{
    public partial interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public partial class SupportMapFragment : AndroidX.Fragment.App.Fragment
    {
        internal static SupportMapFragment? Shown { get; private set; }
        internal GoogleMap Map { get; } = new();

        public static SupportMapFragment NewInstance() => new();
        public void GetMapAsync(IOnMapReadyCallback callback) => new Handler(Looper.MainLooper!).Post(() => callback.OnMapReady(Map));

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState) => new MapView(inflater.Context, Map);
        public override void OnStart() { base.OnStart(); Shown = this; }
        public override void OnStop() { if (Shown == this) Shown = null; base.OnStop(); }
    }

    // The map on screen: the host's `screen` lists its markers.
    public partial class MapView : FrameLayout
    {
        readonly GoogleMap _map;
        internal MapView(Android.Content.Context context, GoogleMap map) : base(context) { _map = map; }
        internal override string? ScreenText => string.Join("; ", _map.Markers.Select(m => System.FormattableString.Invariant($"{m.Title} {m.Position.Latitude:0.#####},{m.Position.Longitude:0.#####}")));
    }

    public partial class GoogleMap : Java.Lang.Object
    {
        internal List<Marker> Markers { get; } = new();
        internal List<Circle> Circles { get; } = new();
        internal CameraUpdate? Camera { get; private set; }

        public UiSettings UiSettings { get; } = new();
        /// <summary>
        /// A plain flag here: turning it on needs no location permission, whereas the real map
        /// throws a SecurityException when neither location permission is granted.
        /// </summary>
        public bool MyLocationEnabled { get; set; }
        public event System.EventHandler<MapClickEventArgs>? MapClick;

        /// <summary>
        /// OnMapLoaded is queued on the main looper at once, while the real map calls it only after
        /// the map has finished rendering.
        /// </summary>
        public void SetOnMapLoadedCallback(IOnMapLoadedCallback? callback) { if (callback is not null) new Handler(Looper.MainLooper!).Post(callback.OnMapLoaded); }
        public void MoveCamera(CameraUpdate update) => Camera = update;
        public Marker? AddMarker(MarkerOptions options) { var marker = new Marker(options.Position!, options.Title); Markers.Add(marker); return marker; }
        public Circle AddCircle(CircleOptions options) { var circle = new Circle(options); Circles.Add(circle); return circle; }
        public void Clear() { Markers.Clear(); Circles.Clear(); }
        internal void Click(LatLng point) => MapClick?.Invoke(this, new MapClickEventArgs(point));

        public partial interface IOnMapLoadedCallback
        {
            void OnMapLoaded();
        }

        public partial class MapClickEventArgs : System.EventArgs
        {
            public MapClickEventArgs(LatLng point) { Point = point; }
            public LatLng Point { get; }
        }
    }

    public partial class UiSettings : Java.Lang.Object
    {
        public bool ZoomControlsEnabled { get; set; }
        public bool MyLocationButtonEnabled { get; set; }
    }

    public partial class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(LatLng target, float zoom) { Target = target; Zoom = zoom; }
        internal LatLng Target { get; }
        internal float Zoom { get; }
    }

    public static partial class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new(latLng, zoom);
    }
}

namespace Android.Gms.Maps.Model
{
    public partial class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
    }

    public partial class MarkerOptions : Java.Lang.Object
    {
        internal LatLng? Position { get; private set; }
        internal string? Title { get; private set; }
        public MarkerOptions SetPosition(LatLng latlng) { Position = latlng; return this; }
        public MarkerOptions SetTitle(string? title) { Title = title; return this; }
    }

    public partial class Marker : Java.Lang.Object
    {
        internal Marker(LatLng position, string? title) { Position = position; Title = title; }
        public LatLng Position { get; }
        public string? Title { get; }
    }

    public partial class CircleOptions : Java.Lang.Object
    {
        internal LatLng? Center { get; private set; }
        internal double Radius { get; private set; }
        internal int StrokeColor { get; private set; }
        internal int FillColor { get; private set; }
        internal float StrokeWidth { get; private set; }
        public CircleOptions InvokeCenter(LatLng center) { Center = center; return this; }
        public CircleOptions InvokeRadius(double radius) { Radius = radius; return this; }
        public CircleOptions InvokeStrokeColor(int color) { StrokeColor = color; return this; }
        public CircleOptions InvokeFillColor(int color) { FillColor = color; return this; }
        public CircleOptions InvokeStrokeWidth(float width) { StrokeWidth = width; return this; }
    }

    public partial class Circle : Java.Lang.Object
    {
        /// <summary>
        /// Only the centre and radius are kept, so the options' stroke colour, fill colour and
        /// stroke width are dropped, whereas the real Circle exposes them.
        /// </summary>
        internal Circle(CircleOptions options) { Center = options.Center; Radius = options.Radius; }
        public LatLng? Center { get; }
        public double Radius { get; }
    }
}

namespace AndroidStandIn
{
    public static partial class Phone
    {
        // The host's `pick <lat> <lng>` while a map is on screen: a tap on the map at that point.
        public static bool PickMapPoint(double latitude, double longitude)
        {
            if (Android.Gms.Maps.SupportMapFragment.Shown is not { } shown) return false;
            shown.Map.Click(new Android.Gms.Maps.Model.LatLng(latitude, longitude));
            return true;
        }
    }
}
