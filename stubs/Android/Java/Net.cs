// Stands in for Java.Net name lookup (and Java.IO.IOException): only host names routed to this machine (Phone.Routes) and loopback resolve.
namespace Java.Net
{
    public partial class InetAddress : Java.Lang.Object
    {
        InetAddress(string hostName, string hostAddress) { HostName = hostName; HostAddress = hostAddress; }
        public string HostName { get; }
        public string HostAddress { get; }

        /// <summary>
        /// The result here always holds one address, where a real lookup can return several.
        /// </summary>
        public static InetAddress[] GetAllByName(string? host) => [GetByName(host)];
        public static InetAddress GetByName(string? host)
        {
            if (host is null or "" or "localhost") return new("localhost", "127.0.0.1");
            if (System.Net.IPAddress.TryParse(host, out var ip) && System.Net.IPAddress.IsLoopback(ip)) return new(host, host);
            if (AndroidStandIn.Phone.NetworkConnected && AndroidStandIn.Phone.Routes.TryGetValue(host, out var route)) return new(host, route.Split(':')[0]);
            throw new UnknownHostException($"Unable to resolve host \"{host}\": No address associated with hostname");
        }
    }

    public partial class UnknownHostException : Java.IO.IOException
    {
        public UnknownHostException(string? message) : base(message) { }
    }
}

namespace Java.IO
{
    public partial class IOException : Java.Lang.Exception
    {
        public IOException(string? message) : base(message) { }
    }
}
