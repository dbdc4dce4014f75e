using AndroidStandIn;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using FirebrigadeSMS.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Tests.InHost;

// Issues 5 and 6: an alert from an SMS, a messaging app's notification or a call raises the alarm and the alert screen.
public abstract class AlertHostTest : HostTest
{
    protected static IPreferenceStore Prefs => FirebrigadeSMS.App.Android.App.ContainerScope!.ServiceProvider.GetRequiredService<IPreferenceStore>();

    // A fresh install, onboarded with every permission granted and one listed number (optionally with the call box).
    protected void SetUp(bool callBox = false)
    {
        Start();
        Run("type et_unit_name JSDH", "type et_client_email a@b.cz", "tap b_ok", "dialog positive", "dialog positive", "tap tv_some_perm_not_granted",
            "tap ll_tab_2", "tap b_add_contact", "type et_edit_contact_name Operacni stredisko", "type et_edit_contact_phone +420777123456");
        if (callBox) Run("check cb_phone_is_call_alert_number on", "dialog positive");
        Run("tap b_edit_contact", "tap ll_tab_1");
    }

    // Runs the command, then lets the phone settle until a line starting with the text shows (background work may take a while).
    protected List<string> Until(string start, string command)
    {
        var lines = Run(command);
        for (int i = 0; i < 20 && !lines.Any(l => l.TrimStart().StartsWith(start)); i++) lines.AddRange(Run(""));
        return lines;
    }
}

public class AlertTests : AlertHostTest
{
    [Fact]
    public void ListedSmsRaisesAlarmAndScreenAndYesOrNoStoreTheReactionAndSendQuickAnswers()
    {
        SetUp();
        Run("tap ll_tab_3", "tap b_quick_answer_section/header_container", "type et_qa_phone +420601111222", "type et_qa_message_pos Jedu",
            "type et_qa_message_neg Nejedu", "check cb_answr_pos_send on", "check cb_answr_neg_send on", "tap ll_tab_1");
        var alert = Run("sms 777123456 P-LES pozar lesa", "screen");
        foreach (var line in new[] { "device: vibration on", "device: torch on", "device: sound general_rotating_siren playing", "notification 1001: Poplach | P-LES pozar lesa",
            "activity: AlertActivity", "tv_content TextView \"P-LES pozar lesa\"", "tv_alert_category_key TextView \"P-\" [#FFFF7043]", "tv_alert_category_note TextView \"Požár\"", "tv_alert_since_alert" })
            Line(alert, line);

        var yes = Run("tap b_answer_yes", "screen");
        Line(yes, "sms-sent +420601111222: Jedu");
        Line(yes, "device: sound stopped");
        Line(yes, "b_answer_yes Button \"Jedu\" [disabled]");
        Line(yes, "b_answer_no Button \"Nejedu\" [disabled]");
        Line(Run("tap ib_close"), "activity: MainActivity");

        var no = Run("sms 00420777123456 P-NB pozar bytu", "tap b_answer_no");
        Line(no, "sms-sent +420601111222: Nejedu");
        Line(no, "activity: MainActivity");
        Line(Run("tap ll_tab_2", "tap ll_tab_1", "screen"), "tv_reaction_statistic TextView \"Jedu: 1, Nejedu: 1, bez reakce: 0\"");
    }

    [Fact]
    public void AlarmStopsAfterAlarmStopMinutesScreenClosesAfterAutoCloseAndFromBackgroundNotificationOrLockOpenIt()
    {
        SetUp();
        Run("tap ll_tab_3", "tap b_alert_section_general_settings/header_container", "tap b_settings_alarm_stop", "type np_number 1", "tap b_ok", "tap ll_tab_1");
        Line(Run("sms +420777123456 P-LES pozar"), "activity: AlertActivity");
        NoLine(Run("wait 55"), "device: vibration off");
        var stopped = Run("wait 10", "screen");
        Line(stopped, "device: vibration off");
        Line(stopped, "device: sound stopped");
        Line(stopped, "activity AlertActivity");
        Line(Run("wait 240"), "activity: MainActivity");

        NoLine(Run("back", "sms +420777123456 P-LES druhy"), "activity: AlertActivity");
        var tapped = Run("tap-notification 1001");
        Line(tapped, "device: vibration off");
        Line(tapped, "activity: AlertActivity");

        Run("tap ib_close", "back", "lock");
        Line(Run("sms +420777123456 P-LES treti"), "activity: AlertActivity");
    }

    [Fact]
    public void UnlistedOrRepeatedSmsRaiseNothingOddSendersDontCrashAndSilentModeKeepsTheAlarmQuiet()
    {
        SetUp();
        NoLine(Run("sms +420600000000 P-LES pozar", "sms HZS P-LES pozar"), "notification 1001");
        Line(Run("sms HZS VYJEZD PRO JSDH"), "activity: AlertActivity");
        Run("tap ib_close");
        NoLine(Run("sms +420777123456 VYJEZD PRO JSDH"), "notification 1001");
        Line(Run("wait 61", "sms +420777123456 VYJEZD PRO JSDH"), "activity: AlertActivity");
        Run("tap ib_close");
        Phone.ReceiveSms("", "VYJEZD PRO bez cisla");
        NoLine(Until("activity: AlertActivity", ""), "error:");

        Run("tap ib_close", "tap ll_tab_3", "tap b_alert_section_general_settings/header_container", "check cb_silent_mode_enabled on");
        var silent = Run("sms +420777123456 P-LES tichy");
        Line(silent, "activity: AlertActivity");
        NoLine(silent, "device: vibration on");
        NoLine(silent, "device: sound");
    }

    [Fact]
    public void TheFirstListedCategoryWhoseKeyTheTextHoldsWins()
    {
        SetUp();
        var nb = Run("sms +420777123456 P-NB pozar bytu", "screen", "tap ib_close");
        try { Line(nb, "tv_alert_category_key TextView \"P-\""); } catch { throw new Exception("DEBUG " + string.Join("\n", Phone.Transcript.Where(l => !l.Contains("torch")).TakeLast(150))); }
        var water = Run("sms +420777123456 ZOZ-VODA tonouci", "screen", "tap ib_close");
        Line(water, "tv_alert_category_key TextView \"ZOZ-\"");
        Line(water, "tv_alert_category_note TextView \"Záchrana osob a zvířat\"");
        NoLine(Run("sms +420777123456 VYJEZD PRO cviceni", "screen"), "tv_alert_category_key");
    }

    [Fact]
    public void IsAlertNumberTakesGeneralFiltersThenTheNumberInAnyFormatWithItsOwnOrTheGlobalFilters()
    {
        Start();
        var list = new List<PhoneNumber> { new() { Phone = "+420777123456" }, new() { Phone = "+420777999888", FilterStart = "HZS", FilterContains = "poplach" } };
        bool Is(string from, string text) => AlarmHelper.IsAlertNumber(Prefs, list, from, text);
        Prefs.SetValue("alert_filter_start", "VYJEZD");
        Prefs.SetValue("alert_filter_contains", "X;JPO III");
        Assert.True(Is("HZS", "vyjezd P-LES") && Is("+420600000000", "a jpo iii b"));
        Assert.False(Is("HZS", "P-LES") || Is("+420600000000", "P-LES"));
        Assert.True(Is("+420 777 123 456", "P-LES") && Is("00420777123456", "P-LES") && Is("777123456", "P-LES"));
        Assert.True(Is("777999888", "hzs: P-LES") && Is("777999888", "velky POPLACH"));
        Assert.False(Is("777999888", "P-LES"));

        Prefs.SetValue("global_filter_start_with", "JSDH");
        Prefs.SetValue("global_filter_contains", "obec;mesto");
        Assert.True(Is("777123456", "JSDH P-LES") && Is("777123456", "P-LES MESTO"));
        Assert.False(Is("777123456", "P-LES") || Is("777999888", "JSDH P-LES"));
    }
}

public class CallAlertTests : AlertHostTest
{
    [Fact]
    public void MessagingNotificationRaisesTheAlertOnceWithItsSmsAndARemovedDialerNotificationStopsTheAlarm()
    {
        SetUp();
        NoLine(Run("notification com.whatsapp +420777123456 | P-LES pozar"), "notification 1001");
        var alert = Run("notification com.google.android.apps.messaging +420777123456 | P-LES pozar", "sms +420777123456 P-LES pozar");
        Line(alert, "activity: AlertActivity");
        Assert.Single(alert, l => l.StartsWith("notification 1001: Poplach"));
        Assert.Equal(["com.whatsapp"], Phone.OtherNotifications.Select(n => n.PackageName));

        Line(Run("notification com.google.android.dialer Hovor | +420777123456", "notification-removed com.google.android.dialer"), "device: vibration off");
        var history = Run("tap ib_close", "screen");
        Assert.Single(history, l => l.Contains("tv_content TextView \"P-LES pozar\""));
    }

    [Fact]
    public void CallOfACallContactRaisesOneAlertPerMinuteAndTheFollowingSmsMergesIntoIt()
    {
        SetUp(callBox: true);
        Line(Until("activity: AlertActivity", "call +420777123456"), "notification 1001: Poplach | Alert call detected");
        try { Line(Run("tap-notification 1001", "screen"), "tv_content TextView \"Alert call detected\""); } catch { Run("", "", ""); throw new Exception("DEBUG " + string.Join("\n", Phone.Transcript.Where(l => !l.Contains("torch")).TakeLast(40)) + "\n" + string.Join("\n", Run("screen"))); }
        NoLine(Run("call +420777123456", "call +420600000000", ""), "notification 1001");

        Line(Run("sms +420777123456 P-LES pozar", "screen"), "tv_content TextView \"P-LES pozar\"");
        Line(Run("notification-removed com.android.incallui"), "device: vibration off");
        var history = Run("tap ib_close", "screen");
        Line(history, "tv_content TextView \"P-LES pozar\"");
        NoLine(history, "tv_content TextView \"Alert call detected\"");

        Prefs.SetValue("PrefsLastCallAlertTime", DateTimeOffset.UtcNow.AddSeconds(-61).UtcTicks);
        try { Line(Until("notification 1001", "call +420777123456"), "notification 1001: Poplach | Alert call detected"); }
        catch { throw new Exception("DEBUG " + Prefs.GetValue("PrefsLastCallAlertTime", 0L) + " now " + DateTimeOffset.UtcNow.UtcTicks + "\n" + string.Join("\n", Phone.Transcript.Where(l => !l.Contains("torch")).TakeLast(60))); }
    }
}
