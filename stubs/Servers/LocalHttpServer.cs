// Stands in for the outside servers' web front: a small HTTP/1.1 server on 127.0.0.1 (one request per connection), which the phone reaches through Phone.Routes.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace AndroidStandIn.Servers
{
    public abstract partial class LocalHttpServer
    {
        TcpListener? _listener;
        public int Port { get; private set; }

        // Starts listening on a free port of 127.0.0.1 and returns it.
        public int Start()
        {
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = AcceptAsync(_listener);
            return Port;
        }

        public void Stop() { _listener?.Stop(); _listener = null; }

        // Answers one request: status code and JSON/text body.
        protected abstract (int Status, string Body) Handle(string method, string path, string body);

        async Task AcceptAsync(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception e) when (e is ObjectDisposedException or SocketException) { return; } // stopped
                _ = Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var requestLine = ReadLine(stream).Split(' ');
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (var line = ReadLine(stream); line != ""; line = ReadLine(stream))
                    headers[line[..line.IndexOf(':')]] = line[(line.IndexOf(':') + 1)..].Trim();
                var body = new MemoryStream();
                if (headers.TryGetValue("Content-Length", out var length)) Copy(stream, body, int.Parse(length));
                else if (headers.GetValueOrDefault("Transfer-Encoding") == "chunked")
                {
                    for (int size; (size = Convert.ToInt32(ReadLine(stream).Split(';')[0], 16)) > 0; ReadLine(stream)) Copy(stream, body, size);
                    while (ReadLine(stream) != "") { }
                }
                var (status, text) = Handle(requestLine[0], requestLine[1], Encoding.UTF8.GetString(body.ToArray()));
                var bytes = Encoding.UTF8.GetBytes(text);
                stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n"));
                stream.Write(bytes);
            }
        }

        static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int b; (b = stream.ReadByte()) is not (-1 or '\n');) if (b != '\r') line.Append((char)b);
            return line.ToString();
        }

        static void Copy(Stream from, Stream to, int count)
        {
            var buffer = new byte[count];
            from.ReadExactly(buffer);
            to.Write(buffer);
        }
    }
}
