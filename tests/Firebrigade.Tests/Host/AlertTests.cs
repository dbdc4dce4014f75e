using AndroidStandIn;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using FirebrigadeSMS.Helpers;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Tests.InHost;

// Issues 5 and 6: an alert from an SMS, a messaging app's notification or a call raises the alarm and the alert screen.
public abstract class AlertHostTest : HostTest
{
    /// <summary>
    /// Reads the store from the running app's container scope, so tests can change the settings and
    /// timestamps the app itself uses; this is only valid after Start.
    /// </summary>
    protected static IPreferenceStore Prefs => FirebrigadeSMS.App.Android.App.ContainerScope!.ServiceProvider.GetRequiredService<IPreferenceStore>();

    // A fresh install, onboarded with every permission granted and one listed number (optionally with the call box).
    protected void SetUp(bool callBox = false)
    {
        Start();
        // Each Until below runs its command first, then waits for the named screen: b_ok must
        // bring up the Kategorie dialog, accepting that must bring up Filtr, and so on up to the
        // main screen.
        Run("type et_unit_name JSDH", "type et_client_email a@b.cz");
        Until("dialog: Kategorie", "tap b_ok");
        Until("dialog: Filtr", "dialog positive");
        Until("permission: android.permission.POST_NOTIFICATIONS", "dialog positive");
        Until("activity: MainActivity", "tap tv_some_perm_not_granted");
        // This is the number every later SMS and call comes from, given in other formats.
        Run("tap ll_tab_2", "tap b_add_contact", "type et_edit_contact_name Operacni stredisko", "type et_edit_contact_phone +420777123456");
        // Marks the contact as a call alert number and accepts the confirmation dialog that
        // follows.
        if (callBox) Run("check cb_phone_is_call_alert_number on", "dialog positive");
        Until("toast: Uloženo", "tap b_edit_contact");
        Run("tap ll_tab_1");
    }

    // Runs the command, then the poll commands (by default a moment's settling) until a line starting with the text shows:
    // the app's background work may outlast the host's settling.
    protected List<string> Until(string start, string command, params string[] poll)
    {
        var lines = Run(command);
        // At most 20 polls after the command; an empty command is the default settling poll. If
        // the line never shows, Until still returns what it gathered, and the caller's Line check
        // is what fails.
        for (int i = 0; i < 20 && !lines.Any(l => l.TrimStart().StartsWith(start)); i++) lines.AddRange(Run(poll.Length > 0 ? poll : [""]));
        return lines;
    }

    // An SMS arrives; its processing service ends when it is done.
    protected List<string> Sms(string from, string text) => Until("notification 1003: cancelled", $"sms {from} {text}");

    // Close on the alert screen stores the reaction time, then returns to the main screen.
    protected List<string> Close() => Until("activity: MainActivity", "tap ib_close");
}

public class AlertTests : AlertHostTest
{
    [Fact]
    public void ListedSmsRaisesAlarmAndScreenAndYesOrNoStoreTheReactionAndSendQuickAnswers()
    {
        SetUp();
        // Sets the quick-answer number and texts, and enables sending both the yes and the no
        // answer.
        Run("tap ll_tab_3", "tap b_quick_answer_section/header_container", "type et_qa_phone +420601111222", "type et_qa_message_pos Jedu",
            "type et_qa_message_neg Nejedu", "check cb_answr_pos_send on", "check cb_answr_neg_send on", "tap ll_tab_1");
        // The sender lacks +420, yet it is expected to match the listed +420777123456.
        var alert = Sms("777123456", "P-LES pozar lesa");
        // The category views may show only after a later redraw, so the screen is polled.
        alert.AddRange(Until("tv_alert_category_key", "screen", "screen"));
        foreach (var line in new[] { "device: vibration on", "device: torch on", "device: sound general_rotating_siren playing", "notification 1001: Poplach | P-LES pozar lesa",
            "activity: AlertActivity", "tv_content TextView \"P-LES pozar lesa\"", "tv_alert_category_key TextView \"P-\" [#FFFF7043]", "tv_alert_category_note TextView \"Požár\"", "tv_alert_since_alert" })
            Line(alert, line);

        // Yes is expected to send Jedu to the quick-answer number, stop the siren, and disable
        // both answer buttons.
        var yes = Run("tap b_answer_yes", "screen");
        Line(yes, "sms-sent +420601111222: Jedu");
        Line(yes, "device: sound stopped");
        Line(yes, "b_answer_yes Button \"Jedu\" [disabled]");
        Line(yes, "b_answer_no Button \"Nejedu\" [disabled]");
        Close();

        // The same listed number, this time in the 00420 form.
        Sms("00420777123456", "P-NB pozar bytu");
        var no = Run("tap b_answer_no");
        Line(no, "sms-sent +420601111222: Nejedu");
        Line(no, "activity: MainActivity");
        const string Reactions = "tv_reaction_statistic TextView \"Jedu: 1, Nejedu: 1, bez reakce: 0\"";
        // Switching tabs and redrawing are repeated until the statistic counts one yes and one no.
        Line(Until(Reactions, "screen", "tap ll_tab_2", "tap ll_tab_1", "screen"), Reactions);
    }

    [Fact]
    public void AlarmStopsAfterAlarmStopMinutesScreenClosesAfterAutoCloseAndFromBackgroundNotificationOrLockOpenIt()
    {
        SetUp();
        // Sets the alarm stop to one minute through the number picker.
        Run("tap ll_tab_3", "tap b_alert_section_general_settings/header_container", "tap b_settings_alarm_stop", "type np_number 1", "tap b_ok", "tap ll_tab_1");
        Line(Sms("+420777123456", "P-LES pozar"), "activity: AlertActivity");
        // After 55 s the alarm still runs; 10 s more, 65 s in all, stops vibration and sound while
        // the alert screen stays open.
        NoLine(Run("wait 55"), "device: vibration off");
        var stopped = Run("wait 10", "screen");
        Line(stopped, "device: vibration off");
        Line(stopped, "device: sound stopped");
        Line(stopped, "activity AlertActivity");
        // A further 240 s lets the auto-close return the app to the main screen.
        Line(Run("wait 240"), "activity: MainActivity");

        // With the app in the background, a new SMS does not open the alert screen, but tapping
        // its notification does and silences the vibration.
        Run("back");
        NoLine(Sms("+420777123456", "P-LES druhy"), "activity: AlertActivity");
        var tapped = Run("tap-notification 1001");
        Line(tapped, "device: vibration off");
        Line(tapped, "activity: AlertActivity");

        Close();
        // On a locked phone, the alert screen opens by itself.
        Run("back", "lock");
        Line(Sms("+420777123456", "P-LES treti"), "activity: AlertActivity");

        // Left for the main screen rather than closed, the alert screen ends its updates as it goes.
        var left = Phone.TopActivity!;
        Line(Run("tap-notification 72"), "activity: MainActivity");
        // The counter is blanked, 1.5 s pass, and the host settles; if the left screen still
        // updated it, the text would no longer be empty.
        var since = left.FindViewById<Android.Widget.TextView>(FirebrigadeSMS.App.Android.Resource.Id.tv_alert_since_alert)!;
        since.Text = "";
        Thread.Sleep(1500);
        Run("");
        Assert.Equal("", since.Text);
    }

    [Fact]
    public void UnlistedOrRepeatedSmsRaiseNothingOddSendersDontCrashAndSilentModeKeepsTheAlarmQuiet()
    {
        SetUp();
        // Neither an unlisted number nor an unlisted name raises the alarm with this text, but the
        // same name does with VYJEZD PRO JSDH.
        NoLine([.. Sms("+420600000000", "P-LES pozar"), .. Sms("HZS", "P-LES pozar")], "notification 1001");
        Line(Sms("HZS", "VYJEZD PRO JSDH"), "activity: AlertActivity");
        Close();
        // The same text within a minute, now from the listed number, counts as a repeat; after 61
        // s it raises the alarm again.
        NoLine(Sms("+420777123456", "VYJEZD PRO JSDH"), "notification 1001");
        Run("wait 61");
        Line(Sms("+420777123456", "VYJEZD PRO JSDH"), "activity: AlertActivity");
        Close();
        // Sent straight to the phone with an empty sender, which the sms command cannot express,
        // so Until polls with an empty command.
        Phone.ReceiveSms("", "VYJEZD PRO bez cisla");
        var noSender = Until("notification 1003: cancelled", "");
        Line(noSender, "activity: AlertActivity");
        NoLine(noSender, "error:");
        Close();

        // In silent mode the alert screen still opens, but neither vibration nor sound starts.
        Run("tap ll_tab_3", "tap b_alert_section_general_settings/header_container", "check cb_silent_mode_enabled on");
        var silent = Sms("+420777123456", "P-LES tichy");
        Line(silent, "activity: AlertActivity");
        NoLine(silent, "device: vibration on");
        NoLine(silent, "device: sound");
    }

    [Fact]
    public void TheFirstListedCategoryWhoseKeyTheTextHoldsWins()
    {
        SetUp();
        // P-NB text yields key P-, showing that a listed category matched before P-NB could be.
        Sms("+420777123456", "P-NB pozar bytu");
        Line(Until("tv_alert_category_key", "screen", "screen"), "tv_alert_category_key TextView \"P-\"");
        Close();
        Sms("+420777123456", "ZOZ-VODA tonouci");
        var water = Until("tv_alert_category_key", "screen", "screen");
        Line(water, "tv_alert_category_key TextView \"ZOZ-\"");
        Line(water, "tv_alert_category_note TextView \"Záchrana osob a zvířat\"");
        Close();
        Sms("+420777123456", "VYJEZD PRO cviceni");
        // A text with no listed key shows no category view.
        NoLine(Run("", "screen"), "tv_alert_category_key");
        Close();

        // A long SMS arrives in parts: one alert, with the whole text and the key from its second part.
        var text = "VYJEZD PRO JSDH " + string.Concat(Enumerable.Repeat("obec Horni Dolni cp 12, ", 6)) + "P-LES pozar lesa";
        Sms("+420777123456", text);
        var whole = Until("tv_alert_category_key", "screen", "screen");
        Line(whole, $"tv_content TextView \"{text}\"");
        Line(whole, "tv_alert_category_key TextView \"P-\"");
    }

    [Fact]
    public void IsAlertNumberTakesGeneralFiltersThenTheNumberInAnyFormatWithItsOwnOrTheGlobalFilters()
    {
        Start();
        // The first number has no filters of its own; the second accepts only texts starting with
        // HZS or containing poplach.
        var list = new List<PhoneNumber> { new() { Phone = "+420777123456" }, new() { Phone = "+420777999888", FilterStart = "HZS", FilterContains = "poplach" } };
        bool Is(string from, string text) => AlarmHelper.IsAlertNumber(Prefs, list, from, text);
        Prefs.SetValue("alert_filter_start", "VYJEZD");
        Prefs.SetValue("alert_filter_contains", "X;JPO III");
        // Semicolon-separated general filters, compared ignoring case, pass any sender, listed or
        // not.
        Assert.True(Is("HZS", "vyjezd P-LES") && Is("+420600000000", "a jpo iii b"));
        Assert.False(Is("HZS", "P-LES") || Is("+420600000000", "P-LES"));
        // The spaced, 00420 and local forms all match the listed +420777123456.
        Assert.True(Is("+420 777 123 456", "P-LES") && Is("00420777123456", "P-LES") && Is("777123456", "P-LES"));
        Assert.True(Is("777999888", "hzs: P-LES") && Is("777999888", "velky POPLACH"));
        // A listed number whose own filters fail is rejected.
        Assert.False(Is("777999888", "P-LES"));
        // An empty entry (a trailing or doubled separator) filters nothing.
        Prefs.SetValue("alert_filter_start", "VYJEZD;");
        list[1].FilterContains = "poplach;;";
        Assert.False(Is("+420600000000", "P-LES") || Is("777999888", "P-LES"));

        Prefs.SetValue("global_filter_start_with", "JSDH");
        Prefs.SetValue("global_filter_contains", "obec;mesto");
        // Global filters now bind the number without filters of its own: it needs a JSDH start or
        // one of obec and mesto. The filtered number keeps to its own filters only.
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
        // A WhatsApp notification raises nothing, but the Google Messages one raises the alert,
        // and the same text then arriving by SMS raises no second one.
        NoLine(Run("notification com.whatsapp +420777123456 | P-LES pozar"), "notification 1001");
        Line(Until("activity: AlertActivity", "notification com.google.android.apps.messaging +420777123456 | P-LES pozar"), "notification 1001: Poplach | P-LES pozar");
        NoLine(Sms("+420777123456", "P-LES pozar"), "notification 1001");
        // The ignored notification stays among the other apps' notifications.
        Assert.Equal(["com.whatsapp"], Phone.OtherNotifications.Select(n => n.PackageName));

        // A dialer notification that appears and is then removed stops the vibration.
        Line(Run("notification com.google.android.dialer Hovor | +420777123456", "notification-removed com.google.android.dialer"), "device: vibration off");
        Close();
        // Exactly one history row holds the text, so notification and SMS were stored once.
        Assert.Single(Run("screen"), l => l.Contains("tv_content TextView \"P-LES pozar\""));
    }

    [Fact]
    public void CallOfACallContactRaisesOneAlertPerMinuteAndTheFollowingSmsMergesIntoIt()
    {
        SetUp(callBox: true);
        Line(Until("activity: AlertActivity", "call +420777123456"), "notification 1001: Poplach | Alert call detected");
        Line(Run("screen"), "tv_content TextView \"Alert call detected\"");
        // A repeated call within the minute and a call from an unlisted number add no alert, as
        // the count of two at the end proves.
        Run("call +420777123456", "call +420600000000");

        // The SMS replaces the call record's text, and the history keeps only the merged record.
        Sms("+420777123456", "P-LES pozar");
        Line(Run("screen"), "tv_content TextView \"P-LES pozar\"");
        // Removing the in-call notification stops the vibration.
        Line(Run("notification-removed com.android.incallui"), "device: vibration off");
        Close();
        var history = Run("screen");
        Line(history, "tv_content TextView \"P-LES pozar\"");
        NoLine(history, "tv_content TextView \"Alert call detected\"");

        // Moves the last call alert 61 s back, past the one-minute window, so the next call raises
        // a second alert.
        Prefs.SetValue("PrefsLastCallAlertTime", DateTimeOffset.UtcNow.AddSeconds(-61).UtcTicks);
        Until("activity: AlertActivity", "call +420777123456");
        Assert.Equal(2, Phone.Transcript.Count(l => l == "notification 1001: Poplach | Alert call detected"));
    }
}
