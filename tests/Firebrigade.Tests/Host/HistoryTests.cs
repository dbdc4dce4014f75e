/*
 * Raises two alerts from one contact, answers the first and leaves the second to close by itself.
 * It then checks the home tab's reaction statistic and its rows, and deletes one row, comparing
 * the result with the alarm store.
 */
using Firebrigade.Core.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Tests.InHost;

// Issue 7: the alert history on the home tab.
public class HistoryTests : HostTest
{
    [Fact]
    public void HomeTabListsAlertsNewestFirstWithContactReactionColourAndStatisticAndDeletesARow()
    {
        Start();
        Run("type et_unit_name JSDH", "type et_client_email a@b.cz", "tap b_ok", "dialog positive", "dialog positive",
            "tap ll_tab_2", "tap b_add_contact", "type et_edit_contact_name Operační", "type et_edit_contact_phone +420777123456", "tap b_edit_contact");
        Line(Run("sms +420777123456 VYJEZD PRO pozar lesa", "wait 2", "tap b_answer_yes", "tap ib_close"), "activity: MainActivity");
        // The wait runs past the point where the unanswered alert screen closes itself; the number
        // lacks +420 but is still matched to the same contact.
        Line(Run("sms 777123456 VYJEZD PRO P-LES nehoda", "wait 301"), "activity: MainActivity"); // unanswered: the screen closes itself; the same number, without +420

        var home = Run("tap ll_tab_1", "screen");
        Line(home, "tv_reaction_statistic TextView \"Jedu: 1, Nejedu: 0, bez reakce: 1\"");
        // Keeps only the row markers, coloured views other than the tab indicators, headlines and
        // reaction times, joined with " | " so that one pattern can check their order.
        string Rows(List<string> screen) => string.Join(" | ", screen.Select(l => l.Trim()).Where(l => l.StartsWith("row ") || l.StartsWith("v_") && !l.StartsWith("v_indicator")
            || l.StartsWith("tv_headline") || l.StartsWith("tv_alert_reaction_time")));
        // Row 1 is the newer, unanswered alert with its status-bar colour and a grey dot; row 2 is
        // the answered one, with its reaction time and a green dot.
        Assert.Matches(@"^row 1 \| v_status_bar_color View \[#FFFF7043\] \| tv_headline TextView "".* - 777123456 \(Operační\)"" \| v_reaction_dot View \[#FF808080\] \| "
            + @"row 2 \| v_status_bar_color View \| tv_headline TextView "".* \(Operační\)"" \| tv_alert_reaction_time TextView ""Reakce za: 00:00:0\d"" \| v_reaction_dot View \[#FF008000\]$", Rows(home));

        var deleted = Run("row lv_alert_records 1 ib_record_delete", "screen");
        Line(deleted, "toast: Záznam smazán");
        Assert.StartsWith("row 1 | v_status_bar_color View | tv_headline", Rows(deleted));
        NoLine(deleted, "row 2");
        // Only the first, answered alert is left in the store.
        Assert.Equal("VYJEZD PRO pozar lesa", Assert.Single(FirebrigadeSMS.App.Android.App.ContainerScope!.ServiceProvider.GetRequiredService<IAlarmsStore>().Get()).Message);
    }
}
