// Stands in for the phone itself: the app's data folder, the main thread's clock, and the transcript the host prints.
// Every part of the platform stand-in reports what it changed through Phone.Print; the host (stubs/AndroidHost) drives it.
namespace AndroidStandIn
{
    public static partial class Phone
    {
        public static string PackageName { get; set; } = "com.lornevex.firebrigadesms";
        public static string DataRoot { get; set; } = "/data/data";
        public static string DataDir => System.IO.Path.Combine(DataRoot, PackageName);

        public static System.IO.TextWriter Out { get; set; } = System.Console.Out;
        public static readonly List<string> Transcript = new();

        // One line of what the phone shows: "kind: text".
        public static void Print(string kind, string text)
        {
            var line = $"{kind}: {text}";
            lock (Transcript) Transcript.Add(line);
            Out.WriteLine(line);
        }

        // Deletes the app's data (a fresh install), as the host's --reset does.
        public static void ClearData()
        {
            if (System.IO.Directory.Exists(DataDir)) System.IO.Directory.Delete(DataDir, true);
        }
    }
}
