/*
 * Covers the phone-number list: adding a contact picked from the phone's contacts, editing it,
 * deleting it, and the editor's checks. Screen lines are compared with the number store read from
 * the app's container, where Contacts formats each entry as name|phone|start filter|contains
 * filter in store order.
 */
using Firebrigade.Core.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Tests.InHost;

// Issue 8: the phone list: add (a picked contact), edit, delete; the editor's checks.
public class PhoneListTests : HostTest
{
    static List<string> Contacts() => FirebrigadeSMS.App.Android.App.ContainerScope!.ServiceProvider.GetRequiredService<IPhoneNumbersStore>().Get()
        .Select(p => $"{p.Name}|{p.Phone}|{p.FilterStart}|{p.FilterContains}").ToList();

    void OnPhoneTab()
    {
        Start();
        Run("type et_unit_name JSDH", "type et_client_email a@b.cz", "tap b_ok", "dialog positive", "dialog positive", "tap ll_tab_2");
    }

    [Fact]
    public void PickedContactIsAddedEditedAndDeletedAndThenRaisesNoAlert()
    {
        OnPhoneTab();
        // The picked number +420 777-123 456 is put into the form without its spaces and dashes.
        var picked = Run("tap b_add_contact", "tap ib_edit_contact_contact", "pick +420 777-123 456 Jan Novák", "screen");
        Line(picked, "toolbar Toolbar \"Přidat kontakt\"");
        Line(picked, "et_edit_contact_name EditText \"Jan Novák\"");
        Line(picked, "et_edit_contact_phone EditText \"+420777123456\"");
        var added = Run("check cb_phone_primary_alarm_filter on", "type et_edit_contact_filter_contains POZAR", "tap b_edit_contact", "screen");
        Line(added, "toast: Uloženo");
        Line(added, "tv_row_name TextView \"Jméno: Jan Novák\"");
        Line(added, "tv_row_filter_contains TextView \"Obsahuje: POZAR\"");

        Line(Run("row lv_phone_list 1", "screen"), "et_edit_contact_filter_contains EditText \"POZAR\"");
        // Turning the filter box off clears both stored filters, hence the empty fields in the
        // store below.
        var edited = Run("type et_edit_contact_name Operační", "check cb_phone_primary_alarm_filter off", "tap b_edit_contact", "screen");
        Line(edited, "tv_row_name TextView \"Jméno: Operační\"");
        NoLine(edited, "tv_row_filter_contains");
        Assert.Equal(["Operační|+420777123456||"], Contacts());
        // Leaving a new contact's editor with back returns to the numbers tab.
        var back = Run("tap b_add_contact", "back", "screen");
        Line(back, "toolbar Toolbar \"Čísla\"");
        Line(back, "v_indicator_2");

        Line(Run("row lv_phone_list 1 ib_delete_phone"), "toast: Smazáno");
        Assert.Empty(Contacts());
        // With the contact gone, its number no longer raises an alert.
        NoLine(Run("sms +420777123456 Pozar lesa", "wait 2"), "activity: AlertActivity");
    }

    [Fact]
    public void WrongOrDuplicateContactGivesItsMessageAndStoresNothing()
    {
        OnPhoneTab();
        // Saved with no name, the contact takes its phone number as its name.
        Run("tap b_add_contact", "type et_edit_contact_phone +420777123456", "tap b_edit_contact");
        Run("tap b_add_contact", "type et_edit_contact_name Jan", "type et_edit_contact_phone 777000111", "tap b_edit_contact");
        Assert.Equal(["+420777123456|+420777123456||", "Jan|777000111||"], Contacts());

        var empty = Run("tap b_add_contact", "tap b_edit_contact", "screen");
        Line(empty, "til_edit_contact_phone TextInputLayout \"Zadejte telefonní číslo.\"");
        NoLine(empty, "toast: Uloženo");
        // Typed by hand, a number with spaces is refused, unlike the picked one above.
        Line(Run("type et_edit_contact_phone 777 000 222", "tap b_edit_contact", "screen"), "til_edit_contact_phone TextInputLayout \"Číslo není platné telefonní číslo.\"");
        // Names and numbers are checked against the other contacts: Jan and 777000111 are already
        // taken.
        Line(Run("type et_edit_contact_phone 777000222", "type et_edit_contact_name Jan", "tap b_edit_contact"), "toast: Kontakt s tímto jménem už existuje.");
        var duplicate = Run("type et_edit_contact_name Eva", "type et_edit_contact_phone 777000111", "tap b_edit_contact");
        Line(duplicate, "toast: Kontakt s tímto číslem už existuje.");
        NoLine(duplicate, "toast: Uloženo");
        Line(Run("check cb_phone_is_call_alert_number on"), "dialog: Služba usnadnění");
        // Declining the accessibility dialog leaves the call-alert box unchecked.
        NoLine(Run("dialog negative", "screen"), "cb_phone_is_call_alert_number CheckBox \"Poplach i při hovoru z tohoto čísla\" [checked]");
        Run("back");

        // Row 2 is Jan; the other contact's name and number are both refused for it.
        Line(Run("row lv_phone_list 2", "type et_edit_contact_name +420777123456", "tap b_edit_contact"), "toast: Kontakt s tímto jménem už existuje.");
        Line(Run("type et_edit_contact_name Jan", "type et_edit_contact_phone +420777123456", "tap b_edit_contact"), "toast: Kontakt s tímto číslem už existuje.");
        Assert.Equal(2, Contacts().Count);
        // Its own number does not count as a duplicate, so the save succeeds and returns to the
        // list with both entries unchanged.
        Line(Run("type et_edit_contact_phone 777000111", "tap b_edit_contact", "screen"), "toolbar Toolbar \"Čísla\"");
        Assert.Equal(["+420777123456|+420777123456||", "Jan|777000111||"], Contacts());
    }
}
