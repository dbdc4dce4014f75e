/*
 * Android API levels for version checks, using the platform's numbering, so Android 13 is API 33.
 */
namespace FirebrigadeSMS.Helpers;

public static class AndroidConstants
{
    public const int ApiAndroid6 = 23;
    public const int ApiAndroid10 = 29;
    public const int ApiAndroid11 = 30;
    public const int ApiAndroid12 = 31;
    public const int ApiAndroid13 = 33;
    public const int ApiAndroid14 = 34;
}
