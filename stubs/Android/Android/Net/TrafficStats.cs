// Stands in for Android.Net.TrafficStats: the bytes the app's network (Xamarin.Android.Net.AndroidMessageHandler) sent and
// received on the wire since boot; like Android since 7.0, other uids are not reported (-1).
namespace Android.Net
{
    public partial class TrafficStats : Java.Lang.Object
    {
        internal static long TxBytes, RxBytes;
        public static long GetUidTxBytes(int uid) => uid == Android.OS.Process.MyUid() ? System.Threading.Interlocked.Read(ref TxBytes) : -1;
        public static long GetUidRxBytes(int uid) => uid == Android.OS.Process.MyUid() ? System.Threading.Interlocked.Read(ref RxBytes) : -1;
    }
}
