// Stands in for Xamarin.Android.Net.AndroidMessageHandler: a request for a host routed in Phone.Routes goes to its local stand-in server over plain HTTP; nothing else leaves the machine.
// The bytes on its connections are the app's traffic (Android.Net.TrafficStats).
namespace Xamarin.Android.Net
{
    public partial class AndroidMessageHandler : System.Net.Http.HttpMessageHandler
    {
        static readonly System.Net.Http.HttpMessageInvoker Local = new(new System.Net.Http.SocketsHttpHandler
        {
            UseProxy = false,
            ConnectCallback = async (context, cancellationToken) =>
            {
                var socket = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp) { NoDelay = true };
                try { await socket.ConnectAsync(context.DnsEndPoint, cancellationToken); }
                catch { socket.Dispose(); throw; }
                return new CountedStream(new System.Net.Sockets.NetworkStream(socket, ownsSocket: true));
            }
        });

        protected override System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> SendAsync(System.Net.Http.HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            var uri = request.RequestUri!;
            // A host missing from Phone.Routes fails as a failed name lookup, whereas the real
            // handler resolves any host name through DNS.
            if (!AndroidStandIn.Phone.NetworkConnected || !AndroidStandIn.Phone.Routes.TryGetValue(uri.Host, out var route))
                throw new System.Net.Http.HttpRequestException($"Unable to resolve host \"{uri.Host}\": No address associated with hostname");
            request.Headers.Host = uri.IsDefaultPort ? uri.Host : uri.Authority;
            // The request goes over plain HTTP to the local route whatever its scheme, while the
            // real handler connects to the named host and uses TLS for https.
            request.RequestUri = new System.Uri($"http://{route}{uri.PathAndQuery}");
            return Local.SendAsync(request, cancellationToken);
        }

        sealed class CountedStream(System.IO.Stream inner) : System.IO.Stream
        {
            public override bool CanRead => true;
            public override bool CanWrite => true;
            public override bool CanSeek => false;
            public override long Length => throw new System.NotSupportedException();
            public override long Position { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
            public override long Seek(long offset, System.IO.SeekOrigin origin) => throw new System.NotSupportedException();
            public override void SetLength(long value) => throw new System.NotSupportedException();
            public override void Flush() => inner.Flush();
            public override System.Threading.Tasks.Task FlushAsync(System.Threading.CancellationToken cancellationToken) => inner.FlushAsync(cancellationToken);
            public override int Read(byte[] buffer, int offset, int count) => Received(inner.Read(buffer, offset, count));
            public override async System.Threading.Tasks.ValueTask<int> ReadAsync(System.Memory<byte> buffer, System.Threading.CancellationToken cancellationToken = default) =>
                Received(await inner.ReadAsync(buffer, cancellationToken));
            public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); Sent(count); }
            public override async System.Threading.Tasks.ValueTask WriteAsync(System.ReadOnlyMemory<byte> buffer, System.Threading.CancellationToken cancellationToken = default)
            {
                await inner.WriteAsync(buffer, cancellationToken);
                Sent(buffer.Length);
            }
            protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }

            static int Received(int count) { System.Threading.Interlocked.Add(ref global::Android.Net.TrafficStats.RxBytes, count); return count; }
            static void Sent(int count) => System.Threading.Interlocked.Add(ref global::Android.Net.TrafficStats.TxBytes, count);
        }
    }
}
