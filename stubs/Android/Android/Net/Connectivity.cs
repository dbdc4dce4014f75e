// Stands in for Android.Net connectivity: the active network, connected over Wi-Fi unless the host switches Phone.NetworkConnected / Phone.WifiConnected.
namespace Android.Net
{
    public enum NetCapability { Internet = 12, Validated = 16 }
    public enum TransportType { Cellular = 0, Wifi = 1 }

    public partial class Network : Java.Lang.Object { }

    public partial class NetworkCapabilities : Java.Lang.Object
    {
        /// <summary>
        /// Every capability, Validated included, is reported present.
        /// </summary>
        public bool HasCapability(NetCapability capability) => true;
        public bool HasTransport(TransportType transportType) => (transportType == TransportType.Wifi) == AndroidStandIn.Phone.WifiConnected;
    }

    public partial class NetworkInfo : Java.Lang.Object
    {
        /// <summary>
        /// Any network info returned here reports connected.
        /// </summary>
        public bool IsConnected => true;
    }

    public partial class ConnectivityManager : Java.Lang.Object
    {
        public Network? ActiveNetwork => AndroidStandIn.Phone.NetworkConnected ? new() : null;
        public NetworkInfo? ActiveNetworkInfo => AndroidStandIn.Phone.NetworkConnected ? new() : null;
        public NetworkCapabilities? GetNetworkCapabilities(Network? network) => network is null ? null : new();
    }
}
