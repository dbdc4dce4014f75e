using AndroidHost;
using AndroidStandIn;

namespace Firebrigade.Tests.InHost;

// A job's test through the phone host, in this process: start the app, run host commands, look for lines in what they printed.
public abstract class HostTest : IDisposable
{
    protected readonly PhoneHost Host = new();

    /// <summary>
    /// The phone's own echo is silenced. The tests read only the lines each command returns.
    /// </summary>
    protected HostTest() { Phone.Out = TextWriter.Null; }

    protected List<string> Start(bool reset = true) => Host.Start(reset);

    // The lines all the commands printed, in order.
    protected List<string> Run(params string[] commands) => commands.SelectMany(Host.Run).ToList();

    // The first line starting with the text (a screen line without its indent); fails showing every line when there is none.
    protected static string Line(List<string> lines, string start) =>
        lines.FirstOrDefault(l => l.TrimStart().StartsWith(start)) ?? throw new Xunit.Sdk.XunitException($"no line starting \"{start}\" in:\n{string.Join("\n", lines)}");

    protected static void NoLine(List<string> lines, string start)
    {
        // This matches a line start the same way Line does, so a prefix both can't see is neither
        // found nor refused.
        if (lines.FirstOrDefault(l => l.TrimStart().StartsWith(start)) is { } line) throw new Xunit.Sdk.XunitException($"unexpected \"{line}\" in:\n{string.Join("\n", lines)}");
    }

    /// <summary>
    /// Each test gets its own host, released here.
    /// </summary>
    public void Dispose() => Host.Dispose();
}
