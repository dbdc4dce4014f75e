/*
 * Acts as the launcher entry point. It shows the AndroidX splash screen, then waits on a
 * background thread for the app-wide initialization task. When that finishes, it opens the
 * distance-check, alert or main activity on the UI thread, chosen by an intent extra, and copies
 * every incoming extra across. If initialization fails, it logs the error, shows a toast and
 * closes instead of navigating.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using AndroidX.Core.SplashScreen;
using Firebrigade.Core.Helpers;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android;

/// <summary>
/// Launch activity that waits for application initialization and forwards to the requested destination.
/// </summary>
[Activity(
    Name = "com.lornevex.firebrigadesms.App.Android.SplashActivity",
    Theme = "@style/Theme.App.Starting",
    NoHistory = true,
    ScreenOrientation = ScreenOrientation.Portrait,
    Exported = true,
    MainLauncher = true)]
[SupportedOSPlatform("android28.0")]
public class SplashActivity : Activity
{
    /// <summary>
    /// Callers set DestinationExtra to one of the two destination constants. Any other value, or no
    /// value, leads to MainActivity.
    /// </summary>
    public const string DestinationExtra = "startup_destination";
    public const string DistanceCheckDestination = "distance_check";
    public const string AlertDestination = "alert";
    public const string AlertRecordIdExtra = "AlertRecordId";

    /// <summary>
    /// Prevents starting the destination twice if NavigateToDestination runs more than once. It is
    /// only read and written on the UI thread.
    /// </summary>
    private bool _navigationStarted;

    protected override void OnCreate(Bundle savedInstanceState)
    {
        SplashScreen.InstallSplashScreen(this);

        // Initiate all initialization requirements prior to base call
        // ELSE Hot Start Issues
        base.OnCreate(savedInstanceState);

        // Run initialization asynchronously off the UI thread
        Task.Run(async () =>
        {
            try
            {
                // If initialization has already completed, this await returns at once and
                // navigation follows immediately.
                await App.InitializationTask;
            }
            catch (Exception ex)
            {
                Log.Error("SplashActivity", $"Initialization failed: {ex}");
                // The toast and Finish have to run on the UI thread. The return that follows skips
                // navigation entirely.
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, Resource.String.splashscreen_initialization_error, ToastLength.Long)?.Show();
                    Finish();
                });
                return;
            }

            // Navigate on UI thread
            RunOnUiThread(NavigateToDestination);
        });
    }

    protected override void OnResume()
    {
        base.OnResume();
    }

    private void NavigateToDestination()
    {
        // Covers the case where the activity was closed or destroyed while initialization was
        // still pending.
        if (_navigationStarted || IsFinishing || IsDestroyed)
            return;

        _navigationStarted = true;

        var destination = Intent?.GetStringExtra(DestinationExtra);
        // Example: the extra "alert" opens AlertActivity, while null or "foo" opens MainActivity.
        var destinationType = destination switch
        {
            DistanceCheckDestination => typeof(DistanceCheckActivity),
            AlertDestination => typeof(AlertActivity),
            _ => typeof(MainActivity)
        };
        var destinationIntent = new Intent(this, destinationType);

        // Copying all extras passes values such as AlertRecordIdExtra to the destination
        // unchanged.
        var extras = Intent?.Extras;
        if (extras != null)
            destinationIntent.PutExtras(extras);

        StartActivity(destinationIntent);
        // Finishing the splash means Back does not return to it. NoHistory also keeps it off the
        // back stack.
        Finish();
    }
}
