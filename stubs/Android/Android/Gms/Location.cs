// Stands in for Play services' fused location provider (Android.Gms.Location): the phone's position (Phone.Location) and updates when the host moves it.
namespace Android.Gms.Location
{
    public static partial class Priority
    {
        public const int PriorityHighAccuracy = 100;
        public const int PriorityBalancedPowerAccuracy = 102;
        public const int PriorityLowPower = 104;
        public const int PriorityPassive = 105;
    }

    public partial class LocationRequest : Java.Lang.Object
    {
        public int Priority { get; private set; }
        public long IntervalMillis { get; private set; }
        public long MinUpdateIntervalMillis { get; private set; }

        public partial class Builder : Java.Lang.Object
        {
            readonly LocationRequest _request = new();
            public Builder(int priority, long intervalMillis) { _request.Priority = priority; _request.IntervalMillis = _request.MinUpdateIntervalMillis = intervalMillis; }
            public Builder SetMinUpdateIntervalMillis(long minUpdateIntervalMillis) { _request.MinUpdateIntervalMillis = minUpdateIntervalMillis; return this; }
            public LocationRequest Build() => _request;
        }
    }

    public partial class LocationResult : Java.Lang.Object
    {
        LocationResult(IList<Android.Locations.Location> locations) { Locations = locations; }
        public IList<Android.Locations.Location> Locations { get; }
        public Android.Locations.Location? LastLocation => Locations.LastOrDefault();
        public static LocationResult Create(IList<Android.Locations.Location> locations) => new(locations);
    }

    public partial class LocationCallback : Java.Lang.Object
    {
        public virtual void OnLocationResult(LocationResult result) { }
    }

    public partial interface IFusedLocationProviderClient
    {
        Tasks.Task LastLocation { get; }
        Tasks.Task GetCurrentLocation(int priority, Tasks.CancellationToken? cancellationToken);
        Tasks.Task RequestLocationUpdates(LocationRequest request, LocationCallback callback, Android.OS.Looper? looper);
        Tasks.Task RemoveLocationUpdates(LocationCallback callback);
    }

    public static partial class LocationServices
    {
        public static IFusedLocationProviderClient GetFusedLocationProviderClient(Android.Content.Context context) => new FusedLocationProviderClient();
    }

    public static partial class FusedLocationProviderClientExtensions
    {
        public static System.Threading.Tasks.Task<Android.Locations.Location> GetLastLocationAsync(this IFusedLocationProviderClient client)
            => Extensions.TasksExtensions.AsAsync<Android.Locations.Location>(client.LastLocation);
        public static System.Threading.Tasks.Task<Android.Locations.Location> GetCurrentLocationAsync(this IFusedLocationProviderClient client, int priority, Tasks.CancellationToken? cancellationToken = null)
            => Extensions.TasksExtensions.AsAsync<Android.Locations.Location>(client.GetCurrentLocation(priority, cancellationToken));
    }

    // The phone's one location provider: every client shares the registered callbacks.
    public partial class FusedLocationProviderClient : Java.Lang.Object, IFusedLocationProviderClient
    {
        sealed record Updates(LocationCallback Callback, long IntervalMillis, Android.OS.Handler Handler);
        static readonly List<Updates> Registered = new();

        public Tasks.Task LastLocation => Done(AndroidStandIn.Phone.Location);
        /// <summary>
        /// The priority and cancellation token are ignored, and no new fix is taken. The task gives
        /// the stored Phone.Location, which can be null, where Android's getCurrentLocation
        /// computes a fresh location.
        /// </summary>
        public Tasks.Task GetCurrentLocation(int priority, Tasks.CancellationToken? cancellationToken) => Done(AndroidStandIn.Phone.Location);

        // The callback gets the position now (if there is one), every interval after, and whenever the host moves the phone.
        public Tasks.Task RequestLocationUpdates(LocationRequest request, LocationCallback callback, Android.OS.Looper? looper)
        {
            RemoveLocationUpdates(callback);
            // Only IntervalMillis is used. The request's priority and MinUpdateIntervalMillis do
            // not throttle or shape deliveries, unlike the fused provider. A change from
            // Phone.SetLocation is delivered at once, however soon it follows the last delivery.
            var updates = new Updates(callback, request.IntervalMillis, new Android.OS.Handler(looper ?? Android.OS.Looper.MainLooper!));
            lock (Registered) Registered.Add(updates);
            updates.Handler.Post(() => Deliver(updates));
            Repeat(updates);
            return Done(null);
        }

        public Tasks.Task RemoveLocationUpdates(LocationCallback callback)
        {
            lock (Registered)
            {
                foreach (var updates in Registered.Where(u => u.Callback == callback)) updates.Handler.RemoveCallbacksAndMessages(null);
                Registered.RemoveAll(u => u.Callback == callback);
            }
            return Done(null);
        }

        // Called by Phone.SetLocation.
        internal static void LocationChanged()
        {
            lock (Registered) foreach (var updates in Registered) updates.Handler.Post(() => Deliver(updates));
        }

        static void Repeat(Updates updates)
        {
            if (updates.IntervalMillis > 0) updates.Handler.PostDelayed(() => { Deliver(updates); Repeat(updates); }, updates.IntervalMillis);
        }

        static void Deliver(Updates updates)
        {
            if (AndroidStandIn.Phone.Location is { } location) updates.Callback.OnLocationResult(LocationResult.Create([location]));
        }

        static Tasks.Task Done(Java.Lang.Object? result)
        {
            var source = new Tasks.TaskCompletionSource();
            source.SetResult(result);
            return source.Task;
        }
    }
}
