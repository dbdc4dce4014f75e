/*
 * Adds FindRequiredViewById to Android View and Activity through C# extension blocks. Both look up
 * a view of type T by resource id. The View version throws ArgumentNullException naming the id and
 * type when the lookup returns null. The Activity version hands that check to
 * Guard.GetRequiredValueOfType, passing the caller's argument text.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using Android.App;
using Android.Views;
using Firebrigade.Core.Helpers;

namespace Firebrigade.Core.Extensions;

/// <summary>
/// Marks the members for platform analysis as supported only on Android API level 28 or later.
/// </summary>
[SupportedOSPlatform("android28.0")]
public static class GuardExtensions
{
    extension(View view)
    {
        /// <summary>
        /// Metoda nalezení view elementu pro Android.
        /// </summary>
        public T FindRequiredViewById<T>(int resourceId, [CallerArgumentExpression(nameof(resourceId))] string paramName = "")
            where T : View
        {
            var element = view.FindViewById<T>(resourceId);
            return element is null
                ? throw new ArgumentNullException(nameof(element), $"View with ID {resourceId} of type {typeof(T).Name} was not found.")
                : element;
        }
    }

    /// <summary>
    /// paramName is filled with the source text of the resourceId argument, for example
    /// "Resource.Id.title", and passed on to Guard.
    /// </summary>
    extension(Activity activity)
    {
        /// <inheridoc /> <cref langword="View.FindRequiredViewById{T}" />
        public T FindRequiredViewById<T>(int resourceId, [CallerArgumentExpression(nameof(resourceId))] string paramName = "")
            where T : View
            => Guard.GetRequiredValueOfType<T>(activity.FindViewById<T>(resourceId), paramName);
    }
}
