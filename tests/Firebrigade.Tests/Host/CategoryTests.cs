/*
 * Drives the incident-category screens through host commands and checks both the printed screen
 * lines and the category store, read straight from the app's container. Each test starts in
 * OnCategories, whose argument answers the dialog that offers the default categories, and so ends
 * on the category list. The first test takes one new category through creation, editing, a test
 * alert, a real SMS alert and deletion. The second feeds the editor bad input and checks that the
 * store ends up exactly as it began.
 */
using Firebrigade.Core.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Tests.InHost;

// Issue 9: incident categories: import the defaults, add, edit, test, delete; the editor's checks.
public class CategoryTests : HostTest
{
    /// <summary>
    /// Reads the stored categories in store order as name|key|colour strings, the colour as eight
    /// upper-case hex digits with alpha first, so whole rows and their order can be compared.
    /// </summary>
    static List<string> Categories() => FirebrigadeSMS.App.Android.App.ContainerScope!.ServiceProvider.GetRequiredService<IIncidentCategoryStore>().GetAll()
        .Select(c => $"{c.Name}|{c.KeyFiletr}|{c.Color:X8}").ToList();

    /// <summary>
    /// Onboards with a unit name and e-mail, answers the import offer with the given button
    /// (negative leaves the store empty, positive imports the defaults), confirms the next dialog
    /// and opens the list from the menu.
    /// </summary>
    void OnCategories(string importDefaults)
    {
        Start();
        Run("type et_unit_name JSDH", "type et_client_email a@b.cz", "tap b_ok", $"dialog {importDefaults}", "dialog positive", "menu nav_incident_categories");
    }

    // The colour bar shown just before the row's name.
    static string ColourOf(List<string> screen, string name) => screen[screen.FindIndex(l => l.Trim() == $"tv_row_incident_category_name TextView \"{name}\"") - 1].Trim();

    [Fact]
    public void DefaultsImportOnceACategoryIsAddedEditedTestedAndDeletedAndColoursItsAlerts()
    {
        OnCategories("negative");
        Assert.Empty(Categories());
        // Importing twice must still leave exactly 45 rows, all distinct, so the second import
        // adds nothing.
        var imported = Run("tap ib_import_categories", "dialog positive", "tap ib_import_categories", "dialog positive", "screen");
        Line(imported, "row 45");
        NoLine(imported, "row 46");
        Assert.Equal(45, Categories().Distinct().Count());

        // The new category becomes row 46, after the 45 defaults; choice 41 in the colour dialog
        // gives FF77DD77.
        Run("tap b_add_category", "type et_edit_category_name Cvičení", "type et_edit_category_key_filter CVIC", "tap b_edit_cat_color", "dialog 41", "tap b_edit_category");
        Assert.Equal("v_row_incident_category_color View [#FF77DD77]", ColourOf(Run("screen"), "Cvičení"));
        // Save is never tapped after these edits, yet the list and the store below carry the new
        // name and colour.
        Run("row lv_cat_list 46", "type et_edit_category_name Cvičení JSDH", "tap b_edit_cat_color", "dialog 51");
        var test = Run("tap b_test_category_alert", "screen");
        Line(test, "activity: AlertActivity");
        Line(test, "ll_alert_category_bg LinearLayout [#FFAEC6CF]");
        Line(test, "tv_alert_category_note TextView \"Cvičení JSDH\" [#FFAEC6CF]");
        Line(Run("tap ib_close"), "activity: MainActivity"); // a new main screen, as the alert screen starts it with ClearTop
        Assert.Equal("v_row_incident_category_color View [#FFAEC6CF]", ColourOf(Run("menu nav_incident_categories", "screen"), "Cvičení JSDH"));
        Assert.Equal("Cvičení JSDH|CVIC|FFAEC6CF", Categories()[45]);

        // A real SMS whose text contains the key CVIC is shown with that category's key and its
        // colour.
        Line(Run("sms +420777123456 VYJEZD PRO CVIC hasici zbrojnice", "wait 2", "screen"), "tv_alert_category_key TextView \"CVIC\" [#FFAEC6CF]");
        Run("tap ib_close", "menu nav_incident_categories");
        // The row's own delete button removes it at once, with a toast and no confirmation dialog.
        Line(Run("row lv_cat_list 46 ib_delete_incident_category"), "toast: Hotovo");
        NoLine(Run("screen"), "row 46");
        Assert.Equal(45, Categories().Count);
        // Back from the category list returns to the main screen on its first tab.
        var main = Run("back", "screen");
        Line(main, "toolbar Toolbar \"Výjezdy\"");
        Line(main, "v_indicator_1");
    }

    [Fact]
    public void WrongCategoryGivesItsToastAndStoresNothing()
    {
        // The defaults are imported here, so the key P-LES and the name Požár already belong to
        // categories.
        OnCategories("positive");
        var before = Categories();
        var empty = Run("tap b_add_category", "tap b_edit_category");
        Line(empty, "toast: Zadejte název kategorie.");
        NoLine(empty, "toast: Uloženo");
        Line(Run("type et_edit_category_name Cvičení", "tap b_edit_category"), "toast: Zadejte klíč kategorie.");
        Line(Run("type et_edit_category_key_filter P-LES", "tap b_edit_category"), "toast: Tento klíč už má jiná kategorie.");
        Line(Run("type et_edit_category_key_filter CVIC", "type et_edit_category_name Požár", "tap b_edit_category"), "toast: Kategorie s tímto názvem už existuje.");
        Run("back");

        // Editing an existing row runs the same checks, against the other categories.
        Line(Run("row lv_cat_list 2", "type et_edit_category_name Požár", "tap b_edit_category"), "toast: Kategorie s tímto názvem už existuje.");
        Line(Run("type et_edit_category_name Požár – nízká budova", "type et_edit_category_key_filter P-", "tap b_edit_category"), "toast: Tento klíč už má jiná kategorie.");
        var test = Run("type et_edit_category_key_filter", "tap b_test_category_alert");
        Line(test, "toast: Zadejte klíč kategorie.");
        NoLine(test, "activity: AlertActivity");
        // None of the refused saves, nor the refused test alert, changed anything in the store.
        Assert.Equal(before, Categories());
        Line(Run("type et_edit_category_key_filter P-NB", "tap b_edit_category", "screen"), "toolbar Toolbar \"Kategorie událostí\"");
        Line(Run("back", "screen"), "toolbar Toolbar \"Výjezdy\""); // saving left the editor as back does
    }
}
