// The phone host's console: `dotnet run --project stubs/AndroidHost [-- --reset] [--locale xx-YY]`, then one command a line on standard input.
using AndroidHost;
using AndroidStandIn;

Phone.Out = Console.Out;
var locale = args.SkipWhile(a => a != "--locale").Skip(1).FirstOrDefault() ?? "cs-CZ";
using var host = new PhoneHost();
host.Start(args.Contains("--reset"), locale);
for (var line = Console.ReadLine(); line is not null; line = Console.ReadLine())
{
    host.Run(line);
    if (line.Trim() == "quit") break;
}
