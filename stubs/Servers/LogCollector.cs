// Stands in for the log collector the app's logs are sent to: keeps every request body it accepts, refuses the next RefuseNext
// requests, and answers each after DelayMs (a slow network).
namespace AndroidStandIn.Servers
{
    public partial class LogCollector : LocalHttpServer
    {
        public readonly List<string> Bodies = new();
        public int RefuseNext { get; set; }
        public int Refused { get; private set; }
        public int DelayMs { get; set; }

        // Every log line received, in order.
        public IEnumerable<string> Lines { get { lock (Bodies) return Bodies.SelectMany(b => b.Split('\n', StringSplitOptions.RemoveEmptyEntries)).ToList(); } }

        protected override (int Status, string Body) Handle(string method, string path, string body)
        {
            if (method != "POST") return (405, "");
            Thread.Sleep(DelayMs);
            lock (Bodies)
            {
                if (RefuseNext > 0) { RefuseNext--; Refused++; return (503, ""); }
                Bodies.Add(body);
            }
            return (200, "");
        }
    }
}
