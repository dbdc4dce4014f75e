// Stands in for the app's version server (versions.example): answers the latest version code the host sets, as AppVersionControlService reads it.
namespace AndroidStandIn.Servers
{
    public partial class VersionServer : LocalHttpServer
    {
        public const string HostName = "versions.example";
        public string? LastVersionCode { get; set; }
        public int Requests { get; private set; }

        protected override (int Status, string Body) Handle(string method, string path, string body)
        {
            if (method != "GET" || path != "/api/file/getLastVersionCodeFirebrigadeSms") return (404, "");
            Requests++;
            return (200, System.Text.Json.JsonSerializer.Serialize(new { lastVersionCode = LastVersionCode }));
        }
    }
}
