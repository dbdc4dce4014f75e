/*
 * Wraps a C# delegate as a Java success listener for Google Play services tasks, so a successful
 * task passes its result straight to the delegate.
 */
using System;
using System.Runtime.Versioning;
using Android.Gms.Tasks;
using Java.Lang;

namespace FirebrigadeSMS.Listeners
{
    /// <summary>
    /// The platform attribute makes the .NET analyzer warn when this type is used from code not
    /// guarded for Android API 28 or later.
    /// </summary>
    [SupportedOSPlatform("android28.0")]
    public class OnSuccessListener : Java.Lang.Object, IOnSuccessListener
    {
        private readonly Action<Java.Lang.Object> _onSuccess;

        public OnSuccessListener(Action<Java.Lang.Object> onSuccess)
        {
            _onSuccess = onSuccess;
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            _onSuccess(result);
        }
    }
}
