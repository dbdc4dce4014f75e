/*
 * Returns the current Activity as nullable, so callers must handle null.
 */
using Android.App;

namespace FirebrigadeSMS.Interfaces;

public interface IActivityProvider
{
    Activity? GetCurrentActivity();
}
