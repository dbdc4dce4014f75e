/*
 * Receives the result of an activity-result launch and passes a picked audio Uri to the
 * alarm-sound settings controller. The controller can be given at construction or set later with
 * SetController. A result that is not an Android.Net.Uri is ignored, and so is any result that
 * arrives while no controller is set.
 */
using System;
using Android.Net;
using AndroidX.Activity.Result;
using FirebrigadeSMS.App.Android.Controllers; 

namespace FirebrigadeSMS.Callbacks;

[SupportedOSPlatform("android28.0")]
public class PickAudioResultCallback : Java.Lang.Object, IActivityResultCallback
{
    private SettingsSectionControllerAlarmSound? _controller;

    public PickAudioResultCallback()
    {
    }

    public PickAudioResultCallback(SettingsSectionControllerAlarmSound? controller)
    {
        _controller = controller;
    }

    public void SetController(SettingsSectionControllerAlarmSound? controller)
    {
        _controller = controller;
    }

    public void OnActivityResult(Java.Lang.Object? result)
    {
        if (result is Android.Net.Uri uri && _controller != null)
        {
            _controller.HandlePickedAudio(uri);
        }
    }

}
