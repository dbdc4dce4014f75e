/*
 * Tests the settings tab section by section: that every section opens and collapses, and that the
 * alert, volume, timing and sound settings change what the next alert does, as read from the
 * host's device and activity lines. SettingsHostTest holds the shared steps. Onboarded ends with
 * the server reporting version 1.0.0, Open expands one section and returns the screen, and Sms
 * keeps waiting until processing notification 1003 is cancelled. Several tests restart without
 * reset to check that the values shown come back from storage.
 */
using AndroidStandIn;

namespace Firebrigade.Tests.InHost;

// The settings tests' steps: an onboarded app, a section opened on the settings tab, an SMS processed to its end.
public abstract class SettingsHostTest : HostTest
{
    protected void Onboarded()
    {
        Start();
        Run("type et_unit_name JSDH", "type et_client_email a@b.cz", "tap b_ok", "dialog positive", "dialog positive", "server version 1.0.0");
    }

    protected List<string> Open(string section) => Run("tap ll_tab_3", $"tap {section}/header_container", "screen");

    // The phone may be slow: the SMS's lines until its processing notification goes.
    protected List<string> Sms(string from, string text)
    {
        var lines = Run($"sms {from} {text}");
        // Up to 50 zero-length waits are run, each adding its lines, so the list holds everything
        // up to the cancel, or whatever came in 50 steps.
        for (int i = 0; i < 50 && !lines.Contains("notification 1003: cancelled"); i++) lines.AddRange(Run("wait 0"));
        return lines;
    }
}

// Issue 10: the settings sections open and collapse; the alert settings and the alarm sound shape the next alert.
public class SettingsTests : SettingsHostTest
{
    // The section's title, its arrow and the line after them (its body when open).
    static string[] Section(List<string> screen, string id) =>
        screen.SkipWhile(l => l.Trim() != id + " LinearLayout").Skip(2).Append("").Take(3).Select(l => l.Trim()).ToArray();

    /// <summary>
    /// A permission's icon is the line just before its name.
    /// </summary>
    static string IconOf(List<string> screen, string permission) =>
        screen[screen.FindIndex(l => l.Trim() == $"tv_permission_name TextView \"{permission}\"") - 1].Trim();

    /// <summary>
    /// Every alert text starts with VYJEZD PRO, so the default general filter lets it through.
    /// </summary>
    List<string> Alert(string text) => Sms("+420777111222", $"VYJEZD PRO {text}");

    [Fact]
    public void EachSectionOpensWithItsTitleAndCollapsesAndPermissionsOpenByThemselves()
    {
        Onboarded();
        var sections = new (string Id, string Title, string Body)[]
        {
            ("b_settings_section_general_settings", "Obecné", "relativeLayoutGeneralSettingsSection"),
            ("b_permissions_section_general_settings", "Oprávnění", "relativeLayoutPermissionsSection"),
            ("b_app_updates_section_general_settings", "Aktualizace aplikace", "relativeLayoutAppUpdatesSection"),
            ("b_alarm_sound_section_alarm_sound_settings", "Zvuk poplachu", "relativeLayoutAlarmSoundSection"),
            ("b_alert_section_general_settings", "Poplach", "relativeLayoutAlertSection"),
            ("b_General_alert_filter_section", "Filtr poplachových SMS", "relativeLayoutGeneralAlertFilterSection"),
            ("b_other_unit_alert_filter_section", "Filtr pro SMS jiných jednotek", "relativeLayoutOtherAlertFilterSection"),
            ("b_location_filter_section", "Poloha a vzdálenost", "relativeLayoutLocationFilterSection"),
            ("b_quick_answer_section", "Rychlá odpověď", "relativeLayoutQuickAnswerSection"),
            ("b_alert_test_section_alert_test_settings", "Test poplachu", "relativeLayoutAlertTestSection"),
        };
        var screen = Run("tap ll_tab_3", "screen");
        foreach (var (id, title, body) in sections)
        {
            // Only the permissions section starts open; each pass flips the expected state,
            // checked on the first screen and again after each of the two taps.
            var open = id == "b_permissions_section_general_settings";
            foreach (var shown in new[] { screen, Run($"tap {id}/header_container", "screen"), Run($"tap {id}/header_container", "screen") })
            {
                // Section skips the section's own line and the one after it, then takes the title,
                // the arrow and the next line, padded with an empty line so that three always come
                // back even at the end of the screen.
                var lines = Section(shown, id);
                Assert.Equal($"tv_title TextView \"{title}\"", lines[0]);
                Assert.Equal(open ? "iv_arrow_down ImageView" : "iv_arrow_left ImageView", lines[1]);
                Assert.Equal(open, lines[2].StartsWith(body));
                open = !open;
            }
        }

        var permissions = Run("screen");
        // The SMS-receiving row starts with the verified icon, while the Režim Nerušit row does
        // not.
        Assert.Equal("iv_permission_icon ImageView \"verified\"", IconOf(permissions, "Příjem SMS"));
        Assert.Equal("iv_permission_icon ImageView \"validation\"", IconOf(permissions, "Režim Nerušit"));
        // The number of row markers up to a permission's name is that permission's row number,
        // because each row's marker comes before its name.
        var dnd = permissions.TakeWhile(l => l.Trim() != "tv_permission_name TextView \"Režim Nerušit\"").Count(l => l.Trim().StartsWith("row "));
        Line(Run($"row rv_permissions {dnd}"), "activity: android.settings.NOTIFICATION_POLICY_ACCESS_SETTINGS");
        // A row's tap, again after it was bound anew, asks once.
        var sendSms = permissions.TakeWhile(l => l.Trim() != "tv_permission_name TextView \"Odesílání SMS\"").Count(l => l.Trim().StartsWith("row "));
        Run($"row rv_permissions {sendSms}");
        Assert.Single(Run($"row rv_permissions {sendSms}"), l => l.StartsWith("activity: android.settings.APPLICATION_DETAILS_SETTINGS"));
        permissions = Run("tap b_permissions_section_general_settings/header_container", "tap b_permissions_section_general_settings/header_container", "screen");
        // After the section is collapsed and reopened, its rows are bound again and the Režim
        // Nerušit row now shows the verified icon.
        Assert.Equal("iv_permission_icon ImageView \"verified\"", IconOf(permissions, "Režim Nerušit"));
        NoLine(permissions, "error:");
    }

    [Fact]
    public void SilentModeKeepsTheAlertQuietAndVibrationSwitchIsObeyed()
    {
        Onboarded();
        Open("b_alert_section_general_settings");
        Run("check cb_silent_mode_enabled on");
        // With silent mode on, the alert screen opens without a single device line: no sound,
        // volume or vibration.
        var silent = Alert("ticho");
        Line(silent, "activity: AlertActivity");
        NoLine(silent, "device:");

        Run("tap ib_close");
        Open("b_alert_section_general_settings");
        Run("check cb_silent_mode_enabled off", "check cb_vibration_enabled off");
        var loud = Alert("nahlas");
        Line(loud, "device: sound general_rotating_siren playing");
        NoLine(loud, "device: vibration");
    }

    [Fact]
    public void BaseAndCustomModeVolumesSetTheAlertVolumeAndAreShownAfterRestart()
    {
        Onboarded();
        Open("b_alert_section_general_settings");
        Run("tap b_settings_base_alarm_mode_volume", "type np_number 80", "tap b_ok");
        // 80 % of the music stream's 15 steps is 12.
        Line(Alert("zakladni"), "device: volume music 12/15");

        Run("tap ib_close");
        Open("b_alert_section_general_settings");
        // A window from an hour ago to an hour ahead contains the alert's time, so the custom mode
        // applies.
        var (from, to) = (DateTime.Now.AddHours(-1).ToString("HH:mm"), DateTime.Now.AddHours(1).ToString("HH:mm"));
        Run("check cb_settings_custom_alarm_mode on", "tap b_settings_custom_alarm_mode_from", $"type tp_time {from}", "tap b_ok",
            "tap b_settings_custom_alarm_mode_to", $"type tp_time {to}", "tap b_ok", "tap b_settings_custom_alarm_mode_volume", "type np_number 40", "tap b_ok");
        // 40 % of 15 steps is 6.
        Line(Alert("vlastni"), "device: volume music 6/15");

        Start(reset: false);
        var shown = Open("b_alert_section_general_settings");
        Line(shown, "b_settings_base_alarm_mode_volume Button \"80 %\"");
        Line(shown, "cb_settings_custom_alarm_mode CheckBox \"Vlastní režim poplachu v určeném čase\" [checked]");
        Line(shown, $"b_settings_custom_alarm_mode_from Button \"Od {from}\"");
        Line(shown, $"b_settings_custom_alarm_mode_to Button \"Do {to}\"");
        Line(shown, "b_settings_custom_alarm_mode_volume Button \"40 %\"");

        // A phone switched to the 12-hour clock reads the times saved under the 24-hour one.
        Host.Start(false, "en-US");
        // The custom volume still applies, so the times saved earlier were read correctly.
        Line(Alert("hodiny"), "device: volume music 6/15");
    }

    [Fact]
    public void AlarmStopsAndAlertScreenClosesAfterTheirMinutes()
    {
        Onboarded();
        Open("b_alert_section_general_settings");
        // The alarm is set to stop after 1 minute and the alert screen to close after 3.
        Run("tap b_settings_alarm_stop", "type np_number 1", "tap b_ok", "tap b_settings_alarm_auto_close", "type np_number 3", "tap b_ok");
        Line(Alert("minuty"), "device: sound general_rotating_siren playing");
        // 55 s is short of the minute, and 65 s in all passes it.
        NoLine(Run("wait 55"), "device: sound stopped");
        Line(Run("wait 10"), "device: sound stopped");
        // The alert screen stays open after the sound stops.
        Assert.Equal("activity AlertActivity", Run("screen")[0]);
        // 185 s in all passes the 3 minutes, and the main screen comes back.
        Line(Run("wait 120"), "activity: MainActivity");

        Start(reset: false);
        var shown = Open("b_alert_section_general_settings");
        Line(shown, "b_settings_alarm_stop Button \"1 min\"");
        Line(shown, "b_settings_alarm_auto_close Button \"3 min\"");
    }

    [Fact]
    public void ChosenSoundIsPreviewedAndRungAndACustomSoundIsAddedChosenAndDeleted()
    {
        Onboarded();
        Open("b_alarm_sound_section_alarm_sound_settings");
        // The fourth built-in sound previews as bell, and a second tap on play stops it.
        Line(Run("tap rb_ring_4", "tap ib_play_alarm"), "device: sound bell playing");
        Line(Run("tap ib_play_alarm"), "device: sound stopped");
        var left = Run("tap ib_play_alarm", "tap ll_tab_1");
        Line(left, "device: sound stopped");
        // Leaving the tab during a preview stops it and leaves the music volume at 5 of 15.
        Assert.Equal("device: volume music 5/15", left.Last(l => l.StartsWith("device: volume music")));
        // The alert plays the chosen sound as bell_low_volume, not as the bell used for the
        // preview.
        Line(Alert("zvon"), "device: sound bell_low_volume playing");

        Run("tap ib_close");
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "siren.mp3");
        // A 64-byte file at a new temporary path is what gets offered to the audio picker.
        File.WriteAllBytes(file, new byte[64]);
        Open("b_alarm_sound_section_alarm_sound_settings");
        Line(Run("tap btn_add_custom_alarm"), "activity: pick audio/*");
        Line(Run($"pick {file}"), "toast: Zvuk siren.mp3 byl přidán.");
        Line(Run("tap rb_alarm_item", "screen"), "rb_alarm_item RadioButton \"siren.mp3\" [checked]");
        // The alert plays the copy kept in the app's own files folder, not the picked path.
        Line(Alert("vlastni zvuk"), "device: sound /data/data/com.lornevex.firebrigadesms/files/siren.mp3 playing");

        Run("tap ib_close");
        Open("b_alarm_sound_section_alarm_sound_settings");
        // Its file is gone: the preview fails and gives the phone the volume its user set back.
        File.Delete(Path.Combine(Phone.DataDir, "files", "siren.mp3"));
        // Music volume is set to 5 before the failing preview, so the volume it leaves behind can
        // be compared.
        Phone.Service<Android.Media.AudioManager>().SetStreamVolume(Android.Media.Stream.Music, 5, 0);
        Assert.Equal("device: volume music 5/15", Run("tap ib_play_alarm", "device").Last(l => l.StartsWith("device: volume music")));
        Line(Run("tap ib_files_delete"), "dialog: Smazat zvuk siren.mp3?");
        var deleted = Run("dialog positive", "screen");
        NoLine(deleted, "rb_alarm_item");
        // Once the custom sound is deleted, the first built-in sound is the chosen one again.
        Line(deleted, "rb_ring_1 RadioButton \"Rotační siréna\" [checked]");
    }
}
