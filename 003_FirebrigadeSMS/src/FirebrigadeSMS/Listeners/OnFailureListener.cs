/*
 * Adapts a .NET delegate to the Google Play services task failure callback, passing each reported
 * Java exception straight to the supplied action.
 */
using System;
using Android.Gms.Tasks;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.Listeners;

[SupportedOSPlatform("android28.0")]
internal class OnFailureListener : Java.Lang.Object, IOnFailureListener
{
    private readonly Action<Java.Lang.Exception> _onFailure;

    public OnFailureListener(Action<Java.Lang.Exception> onFailure)
    {
        _onFailure = onFailure;
    }

    public void OnFailure(Java.Lang.Exception e)
    {
        _onFailure(e);
    }
}
