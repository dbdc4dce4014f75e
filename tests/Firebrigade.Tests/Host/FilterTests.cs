/*
 * Checks the alert filters, the quick SMS answers and the alert-test SMS, all set through sections
 * of the settings tab. Alerts sends one SMS through Sms and reports whether the alert screen
 * opened, closing it so that the next SMS starts again from the main screen. Each setting is
 * verified more than one way: on screen, in the preference dump, by which SMS raise an alert or
 * which SMS gets sent, and after a restart without reset.
 */
namespace Firebrigade.Tests.InHost;

// Issue 11: the general and shared alert filters let the right SMS through; the quick answers; the alert test SMS.
public class FilterTests : SettingsHostTest
{
    bool Alerts(string from, string text)
    {
        var alert = Sms(from, text).Contains("activity: AlertActivity");
        if (alert) Run("tap ib_close");
        return alert;
    }

    [Fact]
    public void GeneralFiltersStoredFromThePickerPassMatchingSmsFromAnyNumber()
    {
        Onboarded();
        Line(Open("b_General_alert_filter_section"), "b_alarm_start_filter Button \"Nenastaveno\"");
        // Semicolons separate alternatives: the text passes if it starts with POPLACH or with
        // ZKOUSKA.
        Run("tap b_alarm_start_filter", "type et_string_picker_value POPLACH;ZKOUSKA", "tap b_ok");
        // The contains filter's picker opens with its default VYJEZD PRO, which the next step
        // replaces with POZAR.
        Line(Run("tap b_alarm_contains_filter", "screen"), "et_string_picker_value EditText \"VYJEZD PRO\"");
        var shown = Run("type et_string_picker_value POZAR", "tap b_ok", "screen");
        Line(shown, "b_alarm_start_filter Button \"POPLACH;ZKOUSKA\"");
        Line(shown, "b_alarm_contains_filter Button \"POZAR\"");
        Line(Run("prefs"), "alert_filter_start = POPLACH;ZKOUSKA");

        // Matching ignores case: zkouska passes the start filter and pozar the contains filter,
        // while neni poplach has poplach only inside it, and VYJEZD PRO no longer passes once the
        // default is replaced.
        Assert.True(Alerts("+420111222333", "zkouska sireny"));
        Assert.True(Alerts("+420111222333", "velky pozar stodoly"));
        Assert.False(Alerts("+420111222333", "neni poplach"));
        Assert.False(Alerts("+420111222333", "VYJEZD PRO JSDH"));
    }

    [Fact]
    public void SharedFiltersDecideForAListedNumberWithoutItsOwnFilters()
    {
        Onboarded();
        // The contact is saved without +420, yet the SMS below from +420950111222 count as coming
        // from it.
        Run("tap ll_tab_2", "tap b_add_contact", "type et_edit_contact_name Operacni", "type et_edit_contact_phone 950111222", "tap b_edit_contact");
        Open("b_other_unit_alert_filter_section");
        Run("type et_global_start_with_filter JSDH", "type et_global_contains_filter ZASAH;POZAR");
        var prefs = Run("prefs");
        Line(prefs, "global_filter_start_with = JSDH");
        Line(prefs, "global_filter_contains = ZASAH;POZAR");

        Assert.True(Alerts("+420950111222", "jsdh technika"));
        Assert.True(Alerts("+420950111222", "technicky zasah"));
        Assert.False(Alerts("+420950111222", "jen informace"));
        // A number that is not on the list is refused even with a text that matches.
        Assert.False(Alerts("+420777000111", "technicky zasah 2"));
        Line(Open("b_other_unit_alert_filter_section"), "et_global_contains_filter EditText \"ZASAH;POZAR\"");
    }

    [Fact]
    public void QuickAnswerIsSentWithTheReactionWhenItsBoxIsOn()
    {
        Onboarded();
        // From this tap on, sending SMS is permitted; the alert test below is refused before the
        // same tap and sends after it.
        Run("tap tv_some_perm_not_granted");
        Open("b_quick_answer_section");
        // The negative box is turned on and then off again, so only the positive answer is sent.
        Run("type et_qa_phone +420603111222", "type et_qa_message_pos Jedu za 5 min", "type et_qa_message_neg Nejedu", "check cb_answr_pos_send on", "check cb_answr_neg_send on", "check cb_answr_neg_send off");
        Sms("+420777111222", "VYJEZD PRO prvni");
        Line(Run("tap b_answer_yes"), "sms-sent +420603111222: Jedu za 5 min");
        Run("tap ib_close");
        Sms("+420777111222", "VYJEZD PRO druhy");
        NoLine(Run("tap b_answer_no"), "sms-sent");

        // Restart without reset: the settings shown must come back from storage.
        Start(reset: false);
        var shown = Open("b_quick_answer_section");
        Line(shown, "et_qa_phone EditText \"+420603111222\"");
        Line(shown, "cb_answr_pos_send CheckBox \"Odeslat odpověď „Jedu“:\" [checked]");
        Line(shown, "et_qa_message_neg EditText \"Nejedu\"");
        // Exact equality proves the negative box is shown unchecked, with no [checked] suffix.
        Assert.Equal("cb_answr_neg_send CheckBox \"Odeslat odpověď „Nejedu“:\"", Line(shown, "cb_answr_neg_send").Trim());
        Run("check cb_answr_neg_send on");
        Sms("+420777111222", "VYJEZD PRO treti");
        Line(Run("tap b_answer_no"), "sms-sent +420603111222: Nejedu");
    }

    [Fact]
    public void AlertTestSendsItsSmsWithTheDateAndRefusesWhatIsMissing()
    {
        Onboarded();
        Line(Open("b_alert_test_section_alert_test_settings"), "et_alert_test_filter_sms EditText \"VYJEZD PRO\"");
        // Phone number, then text, then permission: with the default text the missing permission
        // is reported, but a blank text is reported before it.
        Line(Run("tap b_settings_test_filter"), "toast: Zadejte telefonní číslo pro test.");
        Run("type et_alert_test_filter_pn +420777555666");
        Line(Run("tap b_settings_test_filter"), "toast: Chybí oprávnění k odesílání SMS.");
        Line(Run("type et_alert_test_filter_sms  ", "tap b_settings_test_filter"), "toast: Zadejte text testovací SMS.");
        NoLine(Run("sent"), "sms-sent");

        Run("tap tv_some_perm_not_granted");
        var sent = Run("type et_alert_test_filter_sms VYJEZD PRO test", "tap b_settings_test_filter");
        // The sent SMS is the typed text followed by the send time in brackets, as day.month.year
        // hours:minutes:seconds.
        Assert.Matches(@"^sms-sent \+420777555666: VYJEZD PRO test \[\d+\.\d+\.\d{4} \d+:\d\d:\d\d\]$", Line(sent, "sms-sent"));

        Start(reset: false);
        Line(Open("b_alert_test_section_alert_test_settings"), "et_alert_test_filter_pn EditText \"+420777555666\"");
    }
}
