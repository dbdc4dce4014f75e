/*
 * Sets the fire station's position and the phone's position through host commands, then checks the
 * computed distance, whether an alert sounds, how long reaching the station takes, and the
 * distance-check notification and screen. StationSet onboards, places the phone at a chosen
 * latitude, picks the station on the map and turns on both the distance check and the stop at the
 * station. The last test calls the location service directly and writes the station's coordinates
 * into the preferences itself.
 */
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Tests.InHost;

// Issue 12: the fire station's location, the distance during an alert, reaching the station, the distance-check screen.
public class LocationTests : HostTest
{
    // Onboarding, then the station at 50.1 14.5 chosen on the map with the phone at <lat> 14.5, the distance check and the stop at the station on.
    List<string> StationSet(string lat)
    {
        Start();
        Run("type et_unit_name JSDH", "type et_client_email a@b.cz", "tap b_ok", "dialog positive", "dialog positive", $"location {lat} 14.5",
            "tap ll_tab_3", "tap b_location_filter_section/header_container", "tap b_update_location", "tap b_update_location",
            "tap b_select_station_location", "pick 50.1 14.5", "tap submitButton", "check cb_enable_distance_check on", "check cb_stop_alarm_at_station on");
        // One more update makes the settings show the position and its distance from the station
        // just chosen.
        return Run("tap b_update_location", "screen");
    }

    [Fact]
    public void FarAlertStaysSilentAndTheDistanceCheckScreenShowsAndStopsTheCheck()
    {
        var settings = StationSet("50.29");
        Line(settings, "tv_current_location TextView \"Aktuální poloha: 50.29000, 14.50000\"");
        // The 0.19 degrees of latitude between 50.29 and 50.1 come to about 21127 m.
        Line(settings, "tv_distance_from_station TextView \"Vzdálenost od stanice: 21127 m\"");
        Line(Run("prefs"), "PrefsFirestationLat = 50.1");

        var alert = Run("sms +420777111222 VYJEZD PRO pozar lesa", "wait 2");
        Line(alert, "activity: AlertActivity");
        // At that distance the alert screen opens without any sound.
        NoLine(alert, "device: sound");
        Line(Run("device"), "device: sound none");

        // Answering yes starts the trip to the station, shown as notification 1002.
        Line(Run("tap b_answer_yes", "wait 2"), "notification 1002: Cesta na stanici");
        Line(Run("tap-notification 1002"), "activity: DistanceCheckActivity");
        var check = Run("wait 2", "screen");
        // The check screen shows the distance to three decimals, with a decimal comma.
        Line(check, "text_current_distance_value TextView \"21127,064 m\"");
        Line(check, "text_duration_value TextView \"00:00:");
        // Closing the check screen leaves its notification in place.
        Line(Run("tap button_close", "wait 2", "notifications"), "notification 1002:");
        Run("tap-notification 1002");
        Line(Run("tap button_stop_distance_check"), "notification 1002: cancelled");
        // Once the check is stopped, the stored duration must not change any more.
        var duration = Line(Run("prefs"), "PrefsPeriodicLocationCheckDuration");
        NoLine(Run("wait 3", "notifications"), "notification 1002");
        Assert.Equal(duration, Line(Run("prefs"), "PrefsPeriodicLocationCheckDuration"));

        // The notification outlives the app's process: its tap starts the app through the splash screen, and stop clears it.
        Run("sms +420777111222 VYJEZD PRO pozar louky", "wait 2", "tap b_answer_yes", "wait 2", "kill");
        Line(Run("tap-notification 1002"), "activity: SplashActivity");
        Line(Run("screen"), "text_current_distance_value TextView \"21127,064 m\"");
        Line(Run("tap button_stop_distance_check"), "notification 1002: cancelled");
    }

    [Fact]
    public void NearAlertRingsAndStopsAfterFiveSecondsAtTheStationWithTheTimeStored()
    {
        StationSet("50.127");
        // 50.127 is about 3002 m from the station, near enough for the siren to ring.
        Line(Run("sms +420777111222 VYJEZD PRO pozar lesa"), "device: sound general_rotating_siren playing");

        // Arriving, leaving and arriving again: the first 3 s spent at the station do not count
        // toward the second stay, as the lines below show.
        Run("location 50.1 14.5001", "wait 3", "location 50.127 14.5", "wait 3");
        var atStation = Run("location 50.1 14.5001", "wait 3", "screen");
        NoLine(atStation, "device: sound stopped");
        Line(atStation, "tv_reachedStation TextView \"Na stanici za: 00:00:");
        // After 6 s in a row at the station the sound stops.
        Line(Run("wait 3"), "device: sound stopped");
        NoLine(Run("notifications"), "notification 1001");

        var history = Run("tap ib_close", "tap ll_tab_1", "screen");
        Line(history, "tv_alert_reached_station TextView \"Na stanici za: 00:00:");
    }

    [Fact]
    public void DistanceIsUnknownWithoutPositionOrStationAndInMetresWithBoth()
    {
        Start();
        var location = FirebrigadeSMS.App.Android.App.ContainerScope!.ServiceProvider.GetRequiredService<ILocationService>();
        // Before any position is known, the service returns null.
        Assert.Null(location.GetCurrentLocationInfoAsync().Result);

        Run("location 50.127 14.5");
        var noStation = location.GetCurrentLocationInfoAsync().Result;
        Assert.Equal("50.12700, 14.50000", noStation.CurrentLocation);
        // A position with no station set gives the coordinates to five decimals, but no distance.
        Assert.Null(noStation.CurrentDistanceNumber);
        Assert.Null(noStation.CurrentDistanceFromStation);

        var prefs = FirebrigadeSMS.App.Android.App.ContainerScope.ServiceProvider.GetRequiredService<Firebrigade.Core.Interfaces.IPreferenceStore>();
        prefs.SetValue("PrefsFirestationLat", 50.1);
        prefs.SetValue("PrefsFirestationLng", 14.5);
        var withStation = location.GetCurrentLocationInfoAsync().Result;
        // 0.027 degrees of latitude come to about 3002 m: the raw value lies between 3000 and 3004
        // and is shown rounded.
        Assert.InRange(withStation.CurrentDistanceNumber!.Value, 3000, 3004);
        Assert.Equal("3002 m", withStation.CurrentDistanceFromStation);
    }
}
