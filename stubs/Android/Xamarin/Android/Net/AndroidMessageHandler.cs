// Stands in for Xamarin.Android.Net.AndroidMessageHandler: a request for a host routed in Phone.Routes goes to its local stand-in server over plain HTTP; nothing else leaves the machine.
namespace Xamarin.Android.Net
{
    public partial class AndroidMessageHandler : System.Net.Http.HttpMessageHandler
    {
        static readonly System.Net.Http.HttpMessageInvoker Local = new(new System.Net.Http.SocketsHttpHandler { UseProxy = false });

        protected override System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> SendAsync(System.Net.Http.HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            var uri = request.RequestUri!;
            if (!AndroidStandIn.Phone.NetworkConnected || !AndroidStandIn.Phone.Routes.TryGetValue(uri.Host, out var route))
                throw new System.Net.Http.HttpRequestException($"Unable to resolve host \"{uri.Host}\": No address associated with hostname");
            request.Headers.Host = uri.IsDefaultPort ? uri.Host : uri.Authority;
            request.RequestUri = new System.Uri($"http://{route}{uri.PathAndQuery}");
            return Local.SendAsync(request, cancellationToken);
        }
    }
}
