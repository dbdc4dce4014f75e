/*
 * Builds two lookup collections from Android string resources, looked up through the supplied
 * Context, so display names follow the device locale: the default incident categories and a named
 * palette of selectable colors. Neither method keeps state. Every call allocates fresh
 * collections, so a caller may change a result without affecting later calls, and each call
 * repeats all resource lookups and color parsing. Both store colors as packed ARGB ints from
 * Color.ParseColor, so a category color can be compared directly with palette values. Both methods
 * need a live Context with the compiled resources and take no other input.
 */
using Android.Content;
using Android.Graphics;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Models;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Firebrigade.Core.Helpers;

/// <summary>
/// The platform compatibility analyzer warns at any call site that is neither guarded for Android
/// API level 28 or later nor itself marked with an equal or higher minimum, so callers targeting
/// older versions must check the OS version first. The attribute has no effect at run time. The
/// class is static and declares no fields, so it carries no state between calls.
/// </summary>
[SupportedOSPlatform("android28.0")]
public static class IncidentCategoryHelper
{
    /// <summary>
    /// Returns 45 categories whose CategoryId runs from 1 to 45 in list order. They fall into five
    /// key families, each starting with a bare prefix entry: "P-" (ids 1–15), "DN-" (16–22), "UNL-"
    /// (23–27), "TP-" (28–36) and "ZOZ-" (37–45). KeyFiletr is a fixed literal that does not depend
    /// on locale, while Name comes from the resource table and can differ per language. Code that
    /// matches on key or id therefore behaves the same in every locale, and code that matches on
    /// Name does not. Colors repeat, for example #D7CCC8 for ids 12, 14 and 15, so a color does not
    /// identify a category.
    /// </summary>
    public static List<IncidentCategory> GetDefaultCategories(Context context)
    {
        // Each bare prefix key is a leading substring of every other key in its family, and
        // "ZOZ-VYSKA" is a leading substring of "ZOZ-VYSKA,HLOUBKA". Two keys, "P-LES,TRAVA" and
        // "ZOZ-VYSKA,HLOUBKA", contain a comma. A comparison by prefix or containment can
        // therefore match several entries, so check any new or renamed key against such uses.
        // Color.ParseColor throws IllegalArgumentException on a malformed string, so one bad
        // literal makes the whole call fail rather than skipping that entry. Nothing here enforces
        // unique CategoryId values, so keep them unique when adding entries.
        return new List<IncidentCategory>
        {
            new() { Name = context.GetString(Resource.String.category_p) , KeyFiletr = "P-", Color = Color.ParseColor("#FF7043"), CategoryId = 1},
            new() { Name = context.GetString(Resource.String.category_p_nb),  KeyFiletr = "P-NB", Color = Color.ParseColor("#FF9E7D"), CategoryId = 2 },
            new() { Name = context.GetString(Resource.String.category_p_vb),  KeyFiletr = "P-VB", Color =Color.ParseColor("#FF8A33"), CategoryId = 3},
            new() { Name = context.GetString(Resource.String.category_p_sklad), KeyFiletr = "P-SKLAD",Color = Color.ParseColor("#FF7F00"), CategoryId = 4},
            new() { Name = context.GetString(Resource.String.category_p_shromazdiste),  KeyFiletr = "P-SHROMAZDISTE", Color = Color.ParseColor("#FF6F00"), CategoryId = 5},
            new() { Name = context.GetString(Resource.String.category_p_tunel), KeyFiletr = "P-TUNEL",Color = Color.ParseColor("#FF5722"), CategoryId = 6 },
            new() { Name = context.GetString(Resource.String.category_p_les), KeyFiletr = "P-LES", Color =  Color.ParseColor("#FF8A65"), CategoryId = 7},
            new() { Name = context.GetString(Resource.String.category_p_trava), KeyFiletr = "P-TRAVA",Color =  Color.ParseColor("#FFB74D"), CategoryId = 8},
            new() { Name = context.GetString(Resource.String.category_p_les_trava), KeyFiletr = "P-LES,TRAVA", Color = Color.ParseColor("#FFA000"), CategoryId = 9},
            new() { Name = context.GetString(Resource.String.category_p_trafo), KeyFiletr = "P-TRAFO",Color =  Color.ParseColor("#FF7043"), CategoryId = 10},
            new() { Name = context.GetString(Resource.String.category_p_dp), KeyFiletr = "P-DP",Color =  Color.ParseColor("#FF5722"), CategoryId = 11},
            new() { Name = context.GetString(Resource.String.category_p_odpad), KeyFiletr = "P-ODPAD", Color = Color.ParseColor("#D7CCC8"), CategoryId = 12},
            new() { Name = context.GetString(Resource.String.category_p_eps), KeyFiletr = "P-EPS",Color =  Color.ParseColor("#FFAB91"), CategoryId = 13 },
            new() { Name = context.GetString(Resource.String.category_p_kos), KeyFiletr = "P-KOS",Color =  Color.ParseColor("#D7CCC8"), CategoryId = 14},
            new() { Name = context.GetString(Resource.String.category_p_kontejner), KeyFiletr = "P-KONTEJNER", Color = Color.ParseColor("#D7CCC8"), CategoryId = 15 },

            new() { Name = context.GetString(Resource.String.category_dn), KeyFiletr = "DN-",Color =  Color.ParseColor("#C2E0FF"), CategoryId = 16},
            new() { Name = context.GetString(Resource.String.category_dn_vypr),  KeyFiletr = "DN-VYPR",Color =  Color.ParseColor("#A3D3F7"), CategoryId = 17},
            new() { Name = context.GetString(Resource.String.category_dn_uklid),  KeyFiletr = "DN-UKLID", Color = Color.ParseColor("#90CAF9"), CategoryId = 18},
            new() { Name = context.GetString(Resource.String.category_dn_vlak), KeyFiletr = "DN-VLAK", Color = Color.ParseColor("#64B5F6"), CategoryId = 19 },
            new() { Name = context.GetString(Resource.String.category_dn_letadlo),KeyFiletr = "DN-LETADLO" , Color = Color.ParseColor("#42A5F5"), CategoryId = 20},
            new() { Name = context.GetString(Resource.String.category_dn_OA), KeyFiletr = "DN-OA", Color =  Color.ParseColor("#2196F3"), CategoryId = 21 },
            new() { Name = context.GetString(Resource.String.category_dn_NA), KeyFiletr = "DN-NA",Color =  Color.ParseColor("#1E88E5"), CategoryId = 22 },

            new() { Name = context.GetString(Resource.String.category_unl), KeyFiletr = "UNL-", Color = Color.ParseColor("#D1C4E9"), CategoryId = 23 },
            new() { Name = context.GetString(Resource.String.category_unl_komunikace), KeyFiletr = "UNL-KOMUNIKACE", Color = Color.ParseColor("#D1C4E9"), CategoryId = 24 },
            new() { Name = context.GetString(Resource.String.category_unl_puda), KeyFiletr = "UNL-PUDA", Color = Color.ParseColor("#B39DDB"), CategoryId = 25 },
            new() { Name = context.GetString(Resource.String.category_unl_voda), KeyFiletr = "UNL-VODA", Color = Color.ParseColor("#9575CD"), CategoryId = 26 },
            new() { Name = context.GetString(Resource.String.category_unl_vzduch), KeyFiletr = "UNL-VZDUCH", Color = Color.ParseColor("#7E57C2") , CategoryId = 27 },

            new() { Name = context.GetString(Resource.String.category_tp), KeyFiletr = "TP-", Color = Color.ParseColor("#C8E6C9"), CategoryId = 28},
            new() { Name = context.GetString(Resource.String.category_tp_nebezpeci), KeyFiletr = "TP-NEBEZPECI", Color = Color.ParseColor("#C8E6C9"), CategoryId = 29 },
            new() { Name = context.GetString(Resource.String.category_tp_izs), KeyFiletr = "TP-IZS", Color = Color.ParseColor("#A5D6A7"), CategoryId = 30 },
            new() { Name = context.GetString(Resource.String.category_tp_destrukce), KeyFiletr = "TP-DESTRUKCE", Color = Color.ParseColor("#81C784"), CategoryId = 31},
            new() { Name = context.GetString(Resource.String.category_tp_prekazka), KeyFiletr = "TP-PREKAZKA",Color = Color.ParseColor("#66BB6A"), CategoryId = 32 },
            new() { Name = context.GetString(Resource.String.category_tp_cerpani), KeyFiletr = "TP-CERPANI",Color = Color.ParseColor("#4CAF50"), CategoryId = 33 },
            new() { Name = context.GetString(Resource.String.category_tp_hmyz),  KeyFiletr = "TP-HMYZ", Color = Color.ParseColor("#9CCC65"), CategoryId = 34 },
            new() { Name = context.GetString(Resource.String.category_tp_mereni), KeyFiletr = "TP-MERENI",Color = Color.ParseColor("#8BC34A"), CategoryId = 35 },
            new() { Name = context.GetString(Resource.String.category_tp_monitor), KeyFiletr = "TP-MONITOR", Color = Color.ParseColor("#7CB342") , CategoryId = 36},

            new() { Name = context.GetString(Resource.String.category_zoz), KeyFiletr = "ZOZ-", Color = Color.ParseColor("#F8BBD0"), CategoryId = 37},
            new() { Name = context.GetString(Resource.String.category_zoz_voda), KeyFiletr = "ZOZ-VODA", Color = Color.ParseColor("#F8BBD0"), CategoryId = 38},
            new() { Name = context.GetString(Resource.String.category_zoz_vytah), KeyFiletr = "ZOZ-VYTAH", Color =  Color.ParseColor("#F48FB1"), CategoryId = 39},
            new() { Name = context.GetString(Resource.String.category_zoz_vyska_hloubka), KeyFiletr = "ZOZ-VYSKA,HLOUBKA",Color = Color.ParseColor("#F06292"), CategoryId = 40 },
            new() { Name = context.GetString(Resource.String.category_zoz_prostor),  KeyFiletr = "ZOZ-PROSTOR", Color = Color.ParseColor("#E57373"), CategoryId = 41 },
            new() { Name = context.GetString(Resource.String.category_zoz_zaval), KeyFiletr = "ZOZ-ZAVAL",Color =  Color.ParseColor("#EF5350"), CategoryId = 42 },
            new() { Name = context.GetString(Resource.String.category_zoz_vyska), KeyFiletr = "ZOZ-VYSKA", Color = Color.ParseColor("#E53935"), CategoryId = 43 },
            new() { Name = context.GetString(Resource.String.category_zoz_hloubka), KeyFiletr = "ZOZ-HLOUBKA", Color = Color.ParseColor("#D32F2F"), CategoryId = 44 },
            new() { Name = context.GetString(Resource.String.category_zoz_aed), KeyFiletr = "ZOZ-AED", Color = Color.ParseColor("#D32F2F"), CategoryId = 45 }
        };
    }



    /// <summary>
    /// Returns a palette of 60 named colors, each mapping a localized display name to a packed ARGB
    /// int: 20 reds and pinks, then 10 each of yellows, oranges, greens and blues. Every literal
    /// has the six-digit "#RRGGBB" form, so ParseColor sets alpha to FF. For example, "#FF6961"
    /// becomes 0xFFFF6961, which is -38559 as a signed int. Values are not unique: "#FFB6C1" is
    /// stored under both pale pink and pastel pink, and "#FFA07A" under both pale tangerine and
    /// soft coral, so turning a color back into a name can yield either key.
    /// </summary>
    public static Dictionary<string, int> GetColorList(Context context)
    {
        // The collection initializer calls Add for each pair. If two of these resource strings
        // resolve to the same text in the active locale, Add throws ArgumentException and no
        // palette is returned, so every translation must keep all 60 names distinct. Not every
        // default category color appears here: #E57373 does, but #FF7043 and #D32F2F do not, so
        // looking up a category's color in this palette can find no entry.
        return new Dictionary<string, int>
        {
            { context.GetString(Resource.String.color_picker_pastel_red),  Color.ParseColor("#FF6961")},
            { context.GetString(Resource.String.color_picker_soft_red),  Color.ParseColor("#FF6B6B")},
            { context.GetString(Resource.String.color_picker_salmon), Color.ParseColor("#FA8072")},
            { context.GetString(Resource.String.color_picker_light_coral),  Color.ParseColor("#F08080")},
            { context.GetString(Resource.String.color_picker_peach_red), Color.ParseColor("#FF9A8B")},
            {context.GetString(Resource.String.color_picker_warm_pink),  Color.ParseColor("#FF8A80")},
            {context.GetString(Resource.String.color_picker_pale_pink),  Color.ParseColor("#FFB6C1")},
            {context.GetString(Resource.String.color_picker_light_pink), Color.ParseColor("#FFCCCB")},
            {context.GetString(Resource.String.color_picker_bubblegum_pink), Color.ParseColor("#FFC1E3")},
            {context.GetString(Resource.String.color_picker_soft_ruby), Color.ParseColor("#E57373")},
            {context.GetString(Resource.String.color_picker_pastel_pink), Color.ParseColor("#FFB6C1")},
            {context.GetString(Resource.String.color_picker_baby_pink), Color.ParseColor("#F8C8DC")},
            {context.GetString(Resource.String.color_picker_carnation_pink), Color.ParseColor("#FFA6C9")},
            {context.GetString(Resource.String.color_picker_cotton_candy),Color.ParseColor("#FFBCD9")},
            {context.GetString(Resource.String.color_picker_rose), Color.ParseColor("#FFABAB")},
            {context.GetString(Resource.String.color_picker_flamingo_pink), Color.ParseColor("#FC8EAC")},
            {context.GetString(Resource.String.color_picker_blush),  Color.ParseColor("#FFC0CB")},
            {context.GetString(Resource.String.color_picker_bubblegum),  Color.ParseColor("#FF85A1")},
            {context.GetString(Resource.String.color_picker_misty_rose),  Color.ParseColor("#FFE4E1")},
            {context.GetString(Resource.String.color_picker_pale_blush),  Color.ParseColor("#F4A6A6")},

            // Yellows
            {context.GetString(Resource.String.color_picker_pastel_yellow),  Color.ParseColor("#FAF884")},
            {context.GetString(Resource.String.color_picker_butter_yellow), Color.ParseColor("#FFFACD")},
            {context.GetString(Resource.String.color_picker_light_gold),  Color.ParseColor("#FFD700")},
            {context.GetString(Resource.String.color_picker_warm_yellow), Color.ParseColor("#FFDD44")},
            {context.GetString(Resource.String.color_picker_mimosa), Color.ParseColor("#F4E04D")},
            {context.GetString(Resource.String.color_picker_sunshine),  Color.ParseColor("#FCE570")},
            {context.GetString(Resource.String.color_picker_pale_yellow), Color.ParseColor("#FFFF99")},
            {context.GetString(Resource.String.color_picker_soft_saffron), Color.ParseColor("#FFD87B")},
            {context.GetString(Resource.String.color_picker_sand_yellow), Color.ParseColor("#FFD27F")},
            {context.GetString(Resource.String.color_picker_lemonade), Color.ParseColor("#FFF44F")},

            // Oranges
            {context.GetString(Resource.String.color_picker_pastel_orange),  Color.ParseColor("#FFB347")},
            {context.GetString(Resource.String.color_picker_peach), Color.ParseColor("#FFDAB9")},
            {context.GetString(Resource.String.color_picker_apricot), Color.ParseColor("#FFB07C")},
            {context.GetString(Resource.String.color_picker_mango), Color.ParseColor("#FFA62B")},
            {context.GetString(Resource.String.color_picker_pale_tangerine), Color.ParseColor("#FFA07A")},
            {context.GetString(Resource.String.color_picker_light_pumpkin), Color.ParseColor("#FFB366")},
            {context.GetString(Resource.String.color_picker_soft_coral), Color.ParseColor("#FFA07A")},
            {context.GetString(Resource.String.color_picker_sandy_orange), Color.ParseColor("#FFA474")},
            {context.GetString(Resource.String.color_picker_sunset), Color.ParseColor("#F96F56")},
            {context.GetString(Resource.String.color_picker_butterscotch), Color.ParseColor("#FFB96C")},

            // Greens
            {context.GetString(Resource.String.color_picker_pastel_green), Color.ParseColor("#77DD77")},
            {context.GetString(Resource.String.color_picker_mint), Color.ParseColor("#98FF98")},
            {context.GetString(Resource.String.color_picker_seafoam_green), Color.ParseColor("#9FE2BF")},
            {context.GetString(Resource.String.color_picker_honeydew),  Color.ParseColor("#D4EDDA")},
            {context.GetString(Resource.String.color_picker_mint_cream), Color.ParseColor("#F5FFFA")},
            {context.GetString(Resource.String.color_picker_light_lime), Color.ParseColor("#B0E57C")},
            {context.GetString(Resource.String.color_picker_paris_green), Color.ParseColor("#50C878")},
            {context.GetString(Resource.String.color_picker_forest_green),Color.ParseColor("#228B22")},
            {context.GetString(Resource.String.color_picker_jade), Color.ParseColor("#00A36C")},
            {context.GetString(Resource.String.color_picker_pastel_teal), Color.ParseColor("#64D8CB")},

            // Blues
            {context.GetString(Resource.String.color_picker_pastel_blue), Color.ParseColor("#AEC6CF")},
            {context.GetString(Resource.String.color_picker_sky_blue),  Color.ParseColor("#87CEEB")},
            {context.GetString(Resource.String.color_picker_light_sky_blue), Color.ParseColor("#87CEFA")},
            {context.GetString(Resource.String.color_picker_powder_blue), Color.ParseColor("#B0E0E6")},
            {context.GetString(Resource.String.color_picker_light_azure), Color.ParseColor("#E0FFFF")},
            {context.GetString(Resource.String.color_picker_spring_sky), Color.ParseColor("#A7C7E7")},
            {context.GetString(Resource.String.color_picker_pastel_periwinkle), Color.ParseColor("#C3CDE6")},
            {context.GetString(Resource.String.color_picker_pale_blue), Color.ParseColor("#AFEEEE")},
            {context.GetString(Resource.String.color_picker_misty_blue), Color.ParseColor("#C6DEF1")},
            {context.GetString(Resource.String.color_picker_cloudy_blue), Color.ParseColor("#BFD3C1")}
        };
    }
}
