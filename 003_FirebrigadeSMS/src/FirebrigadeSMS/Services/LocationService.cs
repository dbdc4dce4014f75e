/*
 * Reads the last known location and its distance in meters to the stored fire station, and runs a
 * repeating check that saves that distance and detects arrival. Each
 * StartPeriodicDistanceCheckAsync call cancels the earlier run and marks the new one with a fresh
 * _periodicCheck object. Checks of a run whose object was replaced or cleared stop rescheduling. A
 * run ends on StopPeriodicDistanceCheck or after five seconds within 100 meters.
 */
using Android.Gms.Location;
using Android.Locations;
using Android.OS;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Events;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using FirebrigadeSMS.Models;
using Microsoft.Extensions.DependencyInjection;
using Wolverine;

namespace FirebrigadeSMS.Services;

[AutoInjectable<ILocationService>(Lifetime = ServiceLifetime.Singleton)]
public class LocationService(
    IFusedLocationProviderClient locationClient,
    IPreferenceStore preferenceStore,
    INotificationManager notificationManager,
    IMessageBus messageBus,
    IAnalytics analytics) : ILocationService
{
    private const int DistanceCheckNotificationId = 1002;
    /// <summary>
    /// Delay after each check finishes, so the real period is this plus the check's own time.
    /// </summary>
    private const int CheckIntervalMs = 1000;
    private const double StationRadiusMeters = 100;
    private const long StationStayToStopMs = 5000;

    /// <summary>
    /// Bound to the main looper, so every check after the first runs on the main thread.
    /// </summary>
    private readonly Handler _handler = new(Looper.MainLooper!);
    private object? _periodicCheck;

    public async Task<LocationMetadata> GetCurrentLocationInfoAsync()
    {
        var location = await locationClient.GetLastLocationAsync();
        // Null despite the non-nullable return type; callers must test for it.
        if (location == null)
            return null!;

        var distance = AlarmHelper.UknownDeviceDistance;
        if (AlarmHelper.IsFirestationLocationSet(preferenceStore))
        {
            var results = new float[1];
            Location.DistanceBetween(location.Latitude, location.Longitude,
                preferenceStore.GetValue("PrefsFirestationLat", double.NaN),
                preferenceStore.GetValue("PrefsFirestationLng", double.NaN), results);
            // The distance in meters, written into the array's first slot.
            distance = results[0];
        }

        return new LocationMetadata { Location = location, DistanceBetween = distance };
    }

    public Task StartPeriodicDistanceCheckAsync(long alertRecordId, Func<bool>? tryStopActiveAlarm = null)
    {
        StopPeriodicDistanceCheck();
        var check = _periodicCheck = new object();
        analytics.PublishInfo("Periodic distance check started.", new { alertRecordId });

        var startedAt = SystemClock.ElapsedRealtime();
        long? arrivedAt = null;
        var stationReached = false;

        async Task CheckDistanceAsync()
        {
            if (_periodicCheck != check)
                return;

            try
            {
                notificationManager.ShowDistanceCheckNotification();
                var distance = (await GetCurrentLocationInfoAsync())?.CurrentDistanceNumber;
                var now = SystemClock.ElapsedRealtime();
                preferenceStore.SetValue("PrefsLastKnownDistanceFromBase", (float)(distance ?? AlarmHelper.UknownDeviceDistance));
                // Example: 3,725,000 ms is stored as 01:02:05; whole days are dropped.
                preferenceStore.SetValue("PrefsPeriodicLocationCheckDuration", TimeSpan.FromMilliseconds(now - startedAt).ToString(@"hh\:mm\:ss"));

                if (distance is not null and <= StationRadiusMeters)
                {
                    arrivedAt ??= now;
                    if (!stationReached)
                    {
                        stationReached = true;
                        // stationReached is never cleared, so the event goes out once per run,
                        // even after leaving and returning.
                        await messageBus.InvokeAsync(new DeviceReachedStationEvent(alertRecordId));
                    }

                    // Example: first inside at 10,000 ms, a check at 15,000 ms ends the run;
                    // leaving the radius in between resets arrivedAt.
                    if (now - arrivedAt >= StationStayToStopMs)
                    {
                        tryStopActiveAlarm?.Invoke();
                        // The callback may have stopped this run or started another, which must
                        // stay running.
                        if (_periodicCheck == check)
                            StopPeriodicDistanceCheck();
                        return;
                    }
                }
                else
                {
                    arrivedAt = null;
                }
            }
            catch (Exception ex)
            {
                // A failed check is logged and the loop goes on.
                analytics.TrackException(ex, "Periodic distance check failed.");
            }

            if (_periodicCheck == check)
                _handler.PostDelayed(() => _ = CheckDistanceAsync(), CheckIntervalMs);
        }

        // The first check runs now on the caller's thread; the returned task does not wait for any
        // check.
        _ = CheckDistanceAsync();
        return Task.CompletedTask;
    }

    public void StopPeriodicDistanceCheck()
    {
        // The notification may be left from a check of an earlier process.
        notificationManager.CloseAppNotification(DistanceCheckNotificationId);
        if (_periodicCheck == null)
            return;

        _periodicCheck = null;
        // A check already in flight still finishes, but the token test keeps it from rescheduling.
        _handler.RemoveCallbacksAndMessages(null);
        analytics.PublishInfo("Periodic distance check stopped.");
    }
}
