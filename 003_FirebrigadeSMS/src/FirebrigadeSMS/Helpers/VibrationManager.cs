/*
 * Vibrates the device in a repeating pattern of 500 ms on and 500 ms off until stopped, using a
 * Handler on the main looper to schedule each pulse. StartVibrating sets the shared is-vibrating
 * flag in the preference store and starts VibrateAction. Each run of VibrateAction checks that
 * flag, vibrates and reschedules itself. StopVibrating drops pending callbacks, cancels the
 * current vibration and clears the flag.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.Enums;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Essentials;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.Helpers;

[SupportedOSPlatform("android28.0")]
[AutoInjectable<IVibrationManager>(Lifetime = ServiceLifetime.Singleton)]
public class VibrationManager : IVibrationManager
{
    private readonly Context context;
    private readonly IAnalytics analytics;
    private Handler? handler;

    private readonly IPreferenceStore preferenceStore;

    public VibrationManager(Context context, IAnalytics analytics, IPreferenceStore preferenceStore)
    {
        this.context = context.GuardAgainstNull();
        this.analytics = analytics.GuardAgainstNull();
        this.preferenceStore = preferenceStore.GuardAgainstNull();
    }

    public void StartVibrating()
    {
        // The flag is kept in the preference store, so a true value blocks new starts until
        // StopVibrating runs.
        if (AlarmHelper.GetIsVibrating(preferenceStore))
            return;

        AlarmHelper.SetIsVibrating(preferenceStore, true);

        var looper = (Looper.MainLooper ?? Looper.MyLooper()).GuardAgainstNull();
        handler = new Handler(looper);
        VibrateAction();
    }

    private void VibrateAction()
    {
        try
        {
            // Checked on each pulse, so clearing the flag elsewhere ends the loop.
            if (!AlarmHelper.GetIsVibrating(preferenceStore)) return;

            Vibration.Vibrate(TimeSpan.FromMilliseconds(500));
            handler?.PostDelayed(() =>
            {
                VibrateAction();
            }, 1000); // 500ms vibrate, 500ms pause
        }
        catch (Exception ex)
        {
            // Any exception stops vibrating, so the loop does not keep rescheduling after a
            // failure.
            analytics.TrackException(ex, memberName: nameof(VibrateAction));
            StopVibrating();
        }
    }

    public void StopVibrating()
    {
        handler?.RemoveCallbacksAndMessages(null);
        Vibration.Cancel();
        AlarmHelper.SetIsVibrating(preferenceStore, false);
    }
}
