/*
 * Checks the app-version check and the sending of stored logs against servers that host commands
 * control (server version, server logs on, off, slow, refuse), and reads what the log server
 * received through Host.Logs. Onboarded here sets no server version, so a check made before a test
 * sets one gets no answer, which the second test relies on. SendLogs waits for a send's result
 * toast and Unsynced reads the unsent-log count from the settings screen; both allow for work that
 * finishes in the background. The log test also opens its own SQLite connection to the app's
 * database so that it can hold the write lock.
 */
using System.Text.RegularExpressions;
using AndroidStandIn;
using Firebrigade.Core.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Tests.InHost;

// Issue 13: the version check and the log shipping against the stand-in servers.
public class ServerTests : HostTest
{
    void Onboarded()
    {
        Start();
        Run("type et_unit_name JSDH", "type et_client_email a@b.cz", "tap b_ok", "dialog positive", "dialog positive");
    }

    [Fact]
    public void NewerVersionShowsNotificationBarAndSettingsState()
    {
        Onboarded();
        // The server now reports a newer version than the installed 1.0.0.
        Run("server version 9.9.9");
        var settings = Run("tap ll_tab_3", "screen");
        Line(settings, "iv_version_state ImageView \"ic_noun_app_version\"");
        Line(settings, "tv_app_version_old TextView");
        Line(settings, "tv_app_version_current TextView \"Nainstalovaná verze: 1.0.0\"");
        Line(settings, "tv_app_version_available TextView \"Dostupná verze: 9.9.9\"");
        Line(Run("tap b_settings_download_new"), "browser: https://app-downloads.example/Aplication");
        // Without a browser, the download gives a toast rather than an error; the flag is set back
        // for the remaining steps.
        Phone.BrowserInstalled = false;
        var noBrowser = Run("tap b_settings_download_new");
        Line(noBrowser, "toast: Není k dispozici žádný prohlížeč.");
        NoLine(noBrowser, "error:");
        Phone.BrowserInstalled = true;

        Line(Run("check cb_disable_periodic_app_version_check on", "prefs"), "PrefsDisablePeriodicAutoAppVersionCheck = true");
        // Turning the periodic check back on runs a check, which posts notification 73 for the
        // newer version.
        Line(Run("check cb_disable_periodic_app_version_check off"), "notification 73: Je dostupná nová verze aplikace");
        Run("tap-notification 73");
        Line(Run("tap ll_tab_1", "screen"), "tv_old_version_warning TextView");
        // The warning on the home tab leads to the settings.
        Line(Run("tap tv_old_version_warning", "screen"), "toolbar Toolbar \"Nastavení\"");
    }

    [Fact]
    public void UnreachableServerHidesTheVersionRowAndSameVersionShowsCurrent()
    {
        Onboarded();
        // No version is set on the server, so the check started by the toggle gets no answer.
        var unreachable = Run("tap ll_tab_3", "check cb_disable_periodic_app_version_check on", "check cb_disable_periodic_app_version_check off", "tap-notification 72", "screen");
        Line(unreachable, "cb_disable_periodic_app_version_check");
        NoLine(unreachable, "tv_app_version_current");
        NoLine(unreachable, "tv_old_version_warning");
        NoLine(unreachable, "notification 73");
        NoLine(unreachable, "error:");

        // The server now reports exactly the installed version.
        Run("server version 1.0.0", "tap ll_tab_1");
        var same = Run("tap ll_tab_3", "tap b_app_updates_section_general_settings/header_container", "check cb_disable_periodic_app_version_check on",
            "check cb_disable_periodic_app_version_check off", "tap-notification 72", "screen");
        Line(same, "iv_version_state ImageView \"ic_noun_app_new_version\"");
        Line(same, "tv_app_version_ok TextView \"Máte nejnovější verzi.\"");
        Line(same, "tv_app_version_current TextView \"Nainstalovaná verze: 1.0.0\"");
        NoLine(same, "tv_app_version_available");
        NoLine(same, "tv_old_version_warning");
        NoLine(same, "notification 73");
    }

    // The send runs in the background until its result toast.
    void SendLogs(string command = "tap b_settings_send_logs", string toast = "toast: Logy odeslány.")
    {
        // The toast may already be among the command's own lines; otherwise waits of 0.2 s are run
        // for up to 10 s until it appears.
        var done = Run(command).Any(l => l.StartsWith(toast));
        Assert.True(done || SpinWait.SpinUntil(() => Run("wait 0.2").Any(l => l.StartsWith(toast)), 10000));
    }

    // The count is read in the background and then shown.
    int Unsynced()
    {
        Thread.Sleep(500);
        // The count is the last word of the line with its closing quote trimmed, so a line ending
        // in 12" gives 12.
        return int.Parse(Line(Run("screen"), "tv_settings_unsyncedLogs").Split(' ')[^1].TrimEnd('"'));
    }

    [Fact]
    public void LogsAreShippedOnceEachAndKeptWhileTheCollectorIsDownOrRefuses()
    {
        Onboarded();
        Run("tap ll_tab_3", "tap b_settings_section_general_settings/header_container");
        // A slow collector: the button shows the send's progress; once the collector is gone, the rest stays.
        Run("server logs on", "server logs slow 5000");
        // While the slow send runs, the button's text shows which step it is in.
        var sending = Line(Run("tap b_settings_send_logs", "screen"), "b_settings_send_logs Button");
        Assert.Contains(sending.Split('"')[1], new[] { "Připravuji…", "Odesílám…", "Čekejte…" });
        // Turning the collector off ends the slow send, and the success toast is still the one
        // awaited.
        SendLogs("server logs off");
        Run("server logs slow 0");

        var before = Unsynced();
        Assert.True(before > 0);
        SendLogs();
        // A send while the collector is off still ends with the success toast, but the count does
        // not fall.
        Assert.True(Unsynced() >= before);

        Run("server logs on", "server logs refuse 3");
        SendLogs();
        // Shown is what is left: rows the app logged after the send (the version check's, say) wait for the next one.
        Assert.Equal(FirebrigadeSMS.App.Android.App.ContainerScope!.ServiceProvider.GetRequiredService<ILogsStore>().GetUndispatchedCount(), Unsynced());
        // The collector refused three times, yet every row arrived exactly once: the received ids
        // run from 1 to their count with no gaps or repeats.
        Assert.Equal(3, Host.Logs.Refused);
        var ids = Host.Logs.Lines.Select(l => int.Parse(Regex.Match(l, "\"Id\":(\\d+)").Groups[1].Value)).Order().ToList();
        Assert.Equal(Enumerable.Range(1, ids.Count), ids);
        Assert.True(ids.Count >= before);

        Run("check cb_disable_auto_log_sending on");
        // Switching automatic sending off and on starts a dispatch that reaches the collector
        // within 5 s.
        var shipped = Host.Logs.Lines.Count();
        Run("check cb_disable_auto_log_sending off");
        Assert.True(SpinWait.SpinUntil(() => Host.Logs.Lines.Count() > shipped, 5000));

        // Another writer holds the database: the sent rows can't be deleted, so the send fails and they stay.
        Run("check cb_disable_auto_log_sending on");
        var left = Unsynced();
        using (var other = new SQLite.SQLiteConnection(Core.CoreTests.DbPath))
        {
            // BEGIN IMMEDIATE takes the database's write lock and keeps it until the connection is
            // disposed.
            other.Execute("BEGIN IMMEDIATE");
            SendLogs(toast: "toast: Odeslání logů selhalo.");
        }
        Assert.True(Unsynced() >= left);

        // The background dispatch fails the same way (its rows sent, their delete refused): it waits its hour, so the
        // writer's end sends nothing more.
        using (var other = new SQLite.SQLiteConnection(Core.CoreTests.DbPath))
        {
            other.Execute("BEGIN IMMEDIATE");
            var received = Host.Logs.Lines.Count();
            Run("check cb_disable_auto_log_sending off");
            Assert.True(SpinWait.SpinUntil(() => Host.Logs.Lines.Count() > received, 10000));
            // The lock is kept 5 s after rows arrive, so the app's delete is attempted while it is
            // still held.
            Thread.Sleep(5000);
        }
        var sent = Host.Logs.Lines.Count();
        Run("wait 3");
        // Once the lock is released, nothing more is sent during the next 3 s.
        Assert.Equal(sent, Host.Logs.Lines.Count());
    }
}
