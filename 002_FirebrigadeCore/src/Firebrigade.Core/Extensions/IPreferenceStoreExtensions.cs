/*
 * Reads the saved ringtone id as a long, converting an older int-typed value on first read.
 */
using Firebrigade.Core.Interfaces;

namespace Firebrigade.Core.Extensions;

public static class IPreferenceStoreExtensions
{
    public static long GetSavedAlarm(this IPreferenceStore prefs)
    {
        var alarm = 0L;
        try
        {
            alarm = prefs.GetValue("ringtone", 0L);
        }
        catch
        {
            alarm = prefs.GetValue("ringtone", 0);
            prefs.ClearValues("ringtone");
            prefs.SetValue("ringtone", alarm);
        }

        return alarm;
    }
}
