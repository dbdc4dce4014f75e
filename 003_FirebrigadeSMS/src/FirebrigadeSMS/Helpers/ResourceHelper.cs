/*
 * Turns a string resource id into text through the given context. It returns the fallback
 * "Undefined text" when the context or id is null, or when the lookup gives null.
 */
using System.Runtime.Versioning;
using Android.Content;
using Firebrigade.Core.Helpers;

namespace FirebrigadeSMS.Helpers;

[SupportedOSPlatform("android28.0")]
public static class ResourceHelper
{
    public static string GetString(Context? context, int? resourceId)
    {
        if (context == null || resourceId == null)
        {
            return "Undefined text";
        }

        var validContext = Guard.GetRequiredValueOfType<Context>(context, nameof(context));
        return Guard.GetRequiredValueOfType<Android.Content.Res.Resources>(validContext.Resources, $"{nameof(validContext)}.{nameof(validContext.Resources)}").GetString((int)resourceId) ?? "Undefined text";
    }
}
