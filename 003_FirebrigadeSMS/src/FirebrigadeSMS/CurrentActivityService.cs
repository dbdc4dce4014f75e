/*
 * Keeps the most recently created, started or resumed activity in a static property and hands it
 * out through IActivityProvider; Android sends these updates only once the object is registered as
 * lifecycle callbacks.
 */
using Android.App;
using Android.OS;
using FirebrigadeSMS.Interfaces;
using System.Runtime.Versioning;

namespace FirebrigadeSMS;

[SupportedOSPlatform("android28.0")]
public class CurrentActivityService() : Java.Lang.Object, Application.IActivityLifecycleCallbacks, IActivityProvider
{
    /// <summary>
    /// Static, so every instance and caller sees the same activity.
    /// </summary>
    public static Activity? CurrentActivity { get; private set; }

    public void OnActivityCreated(Activity activity, Bundle? savedInstanceState)
    {
        CurrentActivity = activity;
    }

    public void OnActivityResumed(Activity activity)
    {
        CurrentActivity = activity;
    }

    public void OnActivityStarted(Activity activity)
    {
        CurrentActivity = activity;
    }

    /// <summary>
    /// Pausing or stopping leaves the activity tracked, so a backgrounded activity can still be
    /// returned.
    /// </summary>
    public void OnActivityPaused(Activity activity)
    {
    }

    public void OnActivityStopped(Activity activity)
    {
    }

    public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
    {
    }

    public void OnActivityDestroyed(Activity activity)
    {
        // Clears only if the destroyed activity is still the tracked one, so a newer activity is
        // not dropped.
        if (CurrentActivity == activity)
        {
            CurrentActivity = null;
        }
    }

    public Activity? GetCurrentActivity()
    {
        return CurrentActivity;
    }
}
