/*
 * Turns an AndroidX fragment result callback into a call to a parameterless C# action.
 */
using System;
using Android.OS;
using AndroidX.Fragment.App;

namespace FirebrigadeSMS.Listeners
{
    public sealed class UnitInfoPickerResultListener :
        Java.Lang.Object,
        IFragmentResultListener
    {
        readonly Action _onCompleted;

        public UnitInfoPickerResultListener(
            Action onCompleted)
        {
            _onCompleted = onCompleted;
        }

        public void OnFragmentResult(
            string requestKey,
            Bundle result)
        {
            // The request key and bundle are ignored, so any result delivered to this listener
            // runs the same action with no data.
            _onCompleted();
        }
    }
}
