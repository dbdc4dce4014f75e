/*
 * Flashes camera torches for alarms in a repeating cycle of 200 ms on and 500 ms off. The
 * constructor picks a back-facing and a front-facing camera that report a flash unit.
 * StartFlashing sets the shared is-flashing flag in the preference store and starts FlashAction,
 * which reschedules itself on a Handler. The loop ends when the flag is cleared or when
 * StopFlashing removes the pending callbacks, and an error inside FlashAction also calls
 * StopFlashing.
 */
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Camera2;
using Android.Hardware.Camera2.Params;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.Content;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Android.App;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.Helpers;

[SupportedOSPlatform("android28.0")]
[AutoInjectable<IFlashlightManager>(Lifetime = ServiceLifetime.Singleton)]
public class FlashlightManager : IFlashlightManager
{
    private readonly CameraManager _cameraManager;
    /// <summary>
    /// Null when no back-facing camera with a flash exists; each torch call is skipped for a null
    /// id.
    /// </summary>
    private readonly string? _backCameraId;
    private readonly string? _frontCameraId;
    private readonly Context _context;
    private Handler? _handler;

    private readonly IPreferenceStore preferenceStore;
    private readonly IAnalytics _analytics;

    public FlashlightManager(Context context, IPreferenceStore preferenceStore, IAnalytics analytics)
    {
        _context = context.GuardAgainstNull();
        _cameraManager = ((CameraManager)_context.GetSystemService(Context.CameraService)!).GuardAgainstNull();
        this.preferenceStore = preferenceStore.GuardAgainstNull();
        _analytics = analytics.GuardAgainstNull();

        // A missing permission is only reported here; StartFlashing checks it again and does
        // nothing without it.
        if (!HasCameraPermission())
        {
            _analytics.PublishInfo("Camera permission is not granted for this device.");
        }

        // Find back and front camera IDs
        foreach (var id in _cameraManager.GetCameraIdList())
        {
            var characteristics = _cameraManager.GetCameraCharacteristics(id);
            var lensFacing = characteristics.Get(CameraCharacteristics.LensFacing);
            var flashAvailable = characteristics.Get(CameraCharacteristics.FlashInfoAvailable);

            // If several cameras face the same way and have a flash, the last one listed wins.
            if (flashAvailable is Java.Lang.Boolean flashBool && flashBool == Java.Lang.Boolean.True)
            {
                if (lensFacing is Java.Lang.Integer facing && (int)facing == (int)LensFacing.Back)
                {
                    _backCameraId = id;
                }
                else if (lensFacing is Java.Lang.Integer facing2 && (int)facing2 == (int)LensFacing.Front)
                {
                    _frontCameraId = id;
                }
            }
        }
    }

    public void StartFlashing()
    {
        // The flag lives in the preference store, so while it reads true a second start is ignored
        // until StopFlashing clears it.
        if (AlarmHelper.GetIsFlashing(preferenceStore) || !HasCameraPermission())
            return;

        AlarmHelper.SetIsFlashing(preferenceStore, true);

        // Callbacks run on the main thread; the current thread's looper is used only if no main
        // looper is returned.
        var looper = (Looper.MainLooper ?? Looper.MyLooper()).GuardAgainstNull();
        _handler = new Handler(looper);

        FlashAction();
        _analytics.PublishInfo($"Flashing manager start flashing was correct.");
    }

    private void FlashAction()
    {
        try
        {
            // Checked on each cycle, so clearing the flag ends the loop at the next on phase even
            // if a callback is still queued.
            if (!AlarmHelper.GetIsFlashing(preferenceStore)) return;

            // Turn back camera on
            if (_backCameraId != null) _cameraManager.SetTorchMode(_backCameraId, true);
            // Turn front camera on
            if (_frontCameraId != null) _cameraManager.SetTorchMode(_frontCameraId, true);

            _handler?.PostDelayed(() =>
            {
                try
                {
                    // Turn both off
                    if (_backCameraId != null) _cameraManager.SetTorchMode(_backCameraId, false);
                    if (_frontCameraId != null) _cameraManager.SetTorchMode(_frontCameraId, false);

                    // One full cycle is 200 + 500 = 700 ms, so the torches turn on about 86 times
                    // a minute.
                    _handler?.PostDelayed(() => FlashAction(), 500); // 500ms off
                }
                catch (Exception ex)
                {
                    _analytics.TrackException(ex, memberName: nameof(FlashAction));
                    StopFlashing();
                }
            }, 200); // 200ms on
        }
        catch (Exception ex)
        {
            _analytics.TrackException(ex, memberName: nameof(FlashAction));
            StopFlashing();
        }
    }

    public void StopFlashing()
    {
        // Dropping all queued callbacks first keeps a pending FlashAction from switching the
        // torches back on after they are turned off.
        _handler?.RemoveCallbacksAndMessages(null);
        if (_backCameraId != null) _cameraManager.SetTorchMode(_backCameraId, false);
        if (_frontCameraId != null) _cameraManager.SetTorchMode(_frontCameraId, false);

        AlarmHelper.SetIsFlashing(preferenceStore, false);

        _analytics.PublishInfo($"Flashing manager stop flashing was correct.");
    }

    private bool HasCameraPermission()
    {
        return AndroidX.Core.Content.ContextCompat.CheckSelfPermission(_context, Android.Manifest.Permission.Camera) == Permission.Granted;
    }
}
