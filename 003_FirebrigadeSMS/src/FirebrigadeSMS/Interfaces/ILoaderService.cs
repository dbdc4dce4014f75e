/*
 * Declares showing or hiding a loader on an Activity and running sync or async work under it;
 * timeouts default to 15.
 */
using Android.App;

namespace FirebrigadeSMS.Interfaces;

public interface ILoaderService
{
    void ShowGlobalLoader(Activity activity, int timeoutInSeconds = 15);

    void HideGlobalLoader(Activity activity);

    void RunWithLoader(
        Activity activity,
        Action work,
        int timeoutSeconds = 15);

    Task RunWithLoaderAsync(
        Activity activity,
        Func<Task> workAsync,
        int timeoutSeconds = 15);
}
