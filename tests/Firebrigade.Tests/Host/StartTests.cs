/*
 * Drives the app in the host through a scripted first and second start. A reset start shows the
 * onboarding dialog. Typed answers and two positive dialog buttons finish it. The stored
 * preferences and the incident category screen are then checked against what was entered and
 * against the helper's default categories. A later start without reset must skip every dialog, and
 * tapping each tab must switch the visible list and move the indicator.
 */
using Firebrigade.Core.Helpers;

namespace Firebrigade.Tests.InHost;

// Issue 4: the app starts in the host, the first run's onboarding stores its answers, a second start opens the main screen.
public class StartTests : HostTest
{
    [Fact]
    public void FreshStartOnboardsThenSecondStartOpensMainScreenWithItsTabs()
    {
        // reset: true clears the stored state, so the first-run onboarding dialog is expected
        // instead of the main screen.
        var start = Start(reset: true);
        Line(start, "activity: MainActivity");
        Line(start, "dialog: BaseUnitInfoPickerFragment");

        Line(Run("type et_unit_name JSDH Horní Dolní", "type et_client_email velitel@example.cz", "tap b_ok"), "dialog: Kategorie událostí");
        Line(Run("dialog positive"), "dialog: Filtr poplachových SMS");
        var answered = Run("dialog positive");
        Line(answered, "permission: android.permission.RECEIVE_SMS granted");
        Line(answered, "permission: android.permission.POST_NOTIFICATIONS granted");
        NoLine(answered, "error:");
        // The first line of the screen dump is the current activity.
        Assert.Equal("activity MainActivity", Run("screen")[0]);

        var prefs = Run("prefs");
        Line(prefs, "PrefsClientBaseUnit = JSDH Horní Dolní");
        Line(prefs, "client_email = velitel@example.cz");
        Line(prefs, "alert_filter_contains = VYJEZD PRO");
        Line(prefs, "first_app_run = false");
        // Trim strips leading whitespace from each dump line so StartsWith can pick out the
        // category rows.
        var categories = Run("menu nav_incident_categories", "screen").Select(l => l.Trim()).Where(l => l.StartsWith("tv_row_incident_category_name"));
        // Assert.Equal over two sequences compares them in order, so the rows must match the
        // helper's default categories in both count and order.
        Assert.Equal(IncidentCategoryHelper.GetDefaultCategories(Android.App.Application.Context).Select(c => $"tv_row_incident_category_name TextView \"{c.Name}\""), categories);

        var second = Start(reset: false);
        Line(second, "activity: MainActivity");
        NoLine(second, "dialog:");
        NoLine(second, "error:");
        // Each tab tap is checked both ways: its own indicator is present and the previously
        // selected tab's indicator is gone.
        var phones = Run("tap ll_tab_2", "screen");
        Line(phones, "lv_phone_list ListView");
        Line(phones, "v_indicator_2");
        NoLine(phones, "v_indicator_1");
        var settings = Run("tap ll_tab_3", "screen");
        Line(settings, "b_settings_section_general_settings");
        Line(settings, "v_indicator_3");
        NoLine(settings, "v_indicator_2");
        var history = Run("tap ll_tab_1", "screen");
        Line(history, "lv_alert_records ListView");
        Line(history, "v_indicator_1");
        NoLine(history, "v_indicator_3");
    }
}
