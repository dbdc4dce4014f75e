/*
 * Preference key names, each equal to its constant's own name.
 */
namespace FirebrigadeSMS.Helpers;

public static class PreferenceKeys
{
    public const string app_missing_some_perm = "app_missing_some_perm";
    public const string client_email = "client_email";
}
