/*
 * Declares two async version queries that need a Context; timeout defaults to 30.
 */
using Android.Content;

namespace FirebrigadeSMS.Interfaces;

public interface IAppVersionControlService
{
    Task<string?> GetAvailableAppVersionAsync(Context context, int timeout = 30);
    Task<bool> IsVersionActualAsync(Context context, int timeout = 30);
}
