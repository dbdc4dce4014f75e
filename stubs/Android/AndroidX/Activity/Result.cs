// Stands in for AndroidX.Activity.Result: activity-result launchers, whose picker the host answers with `pick`.
namespace AndroidX.Activity.Result
{
    public partial interface IActivityResultCallback
    {
        void OnActivityResult(Java.Lang.Object? result);
    }

    public partial class ActivityResultLauncher : Java.Lang.Object
    {
        readonly Contract.ActivityResultContract _contract;
        readonly IActivityResultCallback _callback;
        public ActivityResultLauncher(Contract.ActivityResultContract contract, IActivityResultCallback callback) { _contract = contract; _callback = callback; }
        /// <summary>
        /// Nothing is launched here. The callback runs only once the host answers with pick or
        /// back, whereas Android delivers it when the launched activity returns its result.
        /// </summary>
        public void Launch(Java.Lang.Object? input) =>
            AndroidStandIn.Phone.AwaitPick(input?.ToString() ?? "", value => _callback.OnActivityResult(value is null ? null : _contract.ParseResult(value)));
    }
}

namespace AndroidX.Activity.Result.Contract
{
    public abstract partial class ActivityResultContract : Java.Lang.Object
    {
        internal abstract Java.Lang.Object? ParseResult(string picked);
    }

    public static partial class ActivityResultContracts
    {
        // The picked file comes back as its Uri.
        public partial class GetContent : ActivityResultContract
        {
            internal override Java.Lang.Object? ParseResult(string picked) => Android.Net.Uri.Parse(picked);
        }
    }
}
