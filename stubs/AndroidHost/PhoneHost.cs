// The phone host: boots the app on the platform stand-in and runs the host's commands on the calling thread, which is the phone's main thread.
using System.Globalization;
using Android.App;
using Android.Content;
using AndroidStandIn;
using AndroidStandIn.Servers;
using Microsoft.Extensions.Hosting;
using App = FirebrigadeSMS.App.Android.App;

namespace AndroidHost;

public class PhoneHost : IDisposable
{
    readonly VersionServer _versions = new();
    readonly LogCollector _logs = new();

    public VersionServer Versions => _versions;
    public LogCollector Logs => _logs;

    public void Dispose()
    {
        End();
        _versions.Stop();
        _logs.Stop();
    }

    // The earlier boot's process ends: activities and services go, its generic host (Wolverine) stops, and the app's statics
    // are as a new process finds them. The notification shade is the system's: with keepNotifications it keeps the app's.
    static void End(bool keepNotifications = false)
    {
        Phone.Reset(keepNotifications);
        if (App.ContainerScope is not { } scope) return;
        // Its log lines are written in the background, in order: once a last one is stored, its writes are done (a phone kills the process).
        if (scope.ServiceProvider.GetService(typeof(Firebrigade.Core.Interfaces.IAnalytics)) is Firebrigade.Core.Interfaces.IAnalytics analytics
            && scope.ServiceProvider.GetService(typeof(Firebrigade.Core.Interfaces.ILogsStore)) is Firebrigade.Core.Interfaces.ILogsStore logs)
        {
            var marker = Guid.NewGuid().ToString();
            analytics.PublishInfo(marker);
            for (var i = 0; i < 250 && !Task.Run(() => logs.GetUndispatchedLogsAsync(100000)).Result.Any(l => l.Message == marker); i++) Thread.Sleep(20);
        }
        if (scope.ServiceProvider.GetService(typeof(IHost)) is IHost earlier)
        {
            earlier.StopAsync().Wait(TimeSpan.FromSeconds(5));
            earlier.Dispose();
        }
        typeof(App).GetProperty(nameof(App.IsInitialized))!.SetValue(null, false);
        typeof(App).GetProperty(nameof(App.ContainerScope))!.SetValue(null, null);
    }

    // `kill`: the system ends the app's process; a `tap-notification` then starts it again for that notification.
    bool _killed;

    // A new phone process: nothing of an earlier boot in memory, the app's data cleared on reset. The start lasts while the app
    // initializes behind its splash screen, then a second of the main clock (the main screen's delayed first dialog shows).
    // Returns what the start printed.
    public List<string> Start(bool reset, string locale = "cs-CZ")
    {
        Phone.UseMainThread();
        End();
        if (reset)
        {
            Phone.ClearData();
            SQLite.SQLiteAsyncConnection.ResetPool();
        }
        Phone.LocaleTag = locale;
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = Phone.Culture;
        return Produced(() =>
        {
            Phone.Boot(typeof(App).Assembly);
            WhileStarting();
            Settle();
            Wait(1);
        });
    }

    // The main looper runs while the app initializes behind its splash screen.
    static void WhileStarting()
    {
        var started = System.Diagnostics.Stopwatch.StartNew();
        while ((App.InitializationTask is { IsCompleted: false } || Phone.TopActivity is FirebrigadeSMS.App.Android.SplashActivity) && started.Elapsed.TotalSeconds < 30)
        {
            RunDue();
            Thread.Sleep(20);
        }
    }

    // Echoes the command, runs it, lets the phone settle; returns the lines it printed after the echo.
    public List<string> Run(string command)
    {
        Show($"> {command}");
        return Produced(() => Execute(command.Trim()));
    }

    List<string> Produced(Action action)
    {
        int from;
        lock (Phone.Transcript) from = Phone.Transcript.Count;
        try { action(); }
        catch (Exception e) { Error(e); }
        Settle();
        lock (Phone.Transcript) return Phone.Transcript.Skip(from).ToList();
    }

    static void Show(string line)
    {
        lock (Phone.Transcript) Phone.Transcript.Add(line);
        Phone.Out.WriteLine(line);
    }

    static void Error(Exception e)
    {
        while (e is System.Reflection.TargetInvocationException or AggregateException && e.InnerException is { } inner) e = inner;
        Phone.Print("error", $"{e.GetType().Name}: {e.Message}");
    }

    static int RunDue()
    {
        int ran = 0;
        while (true)
        {
            try { return ran + Android.OS.Looper.MainLooper!.RunDue(); }
            catch (Exception e) { Error(e); ran++; }
        }
    }

    static int TranscriptCount { get { lock (Phone.Transcript) return Phone.Transcript.Count; } }

    // Runs the main looper while work keeps arriving from background tasks (or waits on the thread pool): done after quietMs
    // with nothing new, or after maxMs.
    static void Settle(int quietMs = 500, int maxMs = 8000)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        long quietSince = 0;
        int seen = TranscriptCount;
        while (clock.ElapsedMilliseconds < maxMs)
        {
            bool busy = ThreadPool.PendingWorkItemCount > 0;
            if (RunDue() > 0 || TranscriptCount != seen || busy) { seen = TranscriptCount; quietSince = clock.ElapsedMilliseconds; }
            else if (clock.ElapsedMilliseconds - quietSince >= quietMs) return;
            Thread.Sleep(20);
        }
    }

    // Time passes on the main clock; after each due callback the background work it started gets a moment.
    static void Wait(double seconds)
    {
        var looper = Android.OS.Looper.MainLooper!;
        long target = looper.NowMillis + (long)(seconds * 1000);
        while (looper.NowMillis < target)
        {
            long step = Math.Min(1000, target - looper.NowMillis);
            int count = TranscriptCount, pending = looper.PendingCount;
            try { looper.Advance(step); }
            catch (Exception e) { Error(e); }
            if (TranscriptCount != count || looper.PendingCount != pending) Settle(quietMs: 60);
        }
    }

    void Execute(string command)
    {
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string Rest(int from) => string.Join(' ', words.Skip(from));
        switch (words.FirstOrDefault())
        {
            case null: case "quit": break;
            case "screen": Phone.DescribeScreen().ForEach(Show); break;
            case "tap": Phone.Tap(words[1]); break;
            case "type": Phone.Type(words[1], Rest(2)); break;
            case "check": Phone.Check(words[1], words[2] == "on"); break;
            case "row": Phone.Row(words[1], int.Parse(words[2]), words.ElementAtOrDefault(3)); break;
            case "dialog" when int.TryParse(words[1], out var item): Phone.PressDialogItem(item); break;
            case "dialog": Phone.PressDialogButton(words[1]); break;
            case "menu": Phone.Menu(words[1]); break;
            case "back": if (!Phone.CancelDialog() && !Phone.Pick(null)) Phone.Back(); break;
            case "sms": Phone.ReceiveSms(words[1], Rest(2)); break;
            case "notification":
                var parts = Rest(2).Split(" | ", 2);
                Phone.PostNotification(words[1], parts[0], parts.ElementAtOrDefault(1) ?? "");
                break;
            case "notification-removed": Phone.RemoveNotifications(words[1]); break;
            case "call": Phone.IncomingCall(words[1]); break;
            case "lock": (Phone.ScreenOn, Phone.Locked) = (false, true); break;
            case "kill": End(keepNotifications: true); _killed = true; break;
            case "tap-notification":
                if (_killed) { Phone.Boot(typeof(App).Assembly, launch: false); _killed = false; }
                if (!Phone.TapNotification(int.Parse(words[1]))) throw new InvalidOperationException($"no notification {words[1]}");
                WhileStarting();
                break;
            case "location": Phone.SetLocation(Number(words[1]), Number(words[2])); break;
            case "pick":
                if (words.Length == 3 && double.TryParse(words[1], CultureInfo.InvariantCulture, out var lat) && double.TryParse(words[2], CultureInfo.InvariantCulture, out var lng)
                    && Phone.PickMapPoint(lat, lng)) break;
                if (!Phone.Pick(Rest(1))) throw new InvalidOperationException("nothing waits for a pick");
                break;
            case "wait": Wait(Number(words[1])); break;
            case "notifications":
                foreach (var (id, n) in Phone.Service<NotificationManager>().Active)
                    Show($"notification {id}: {n.Extras!.GetString(Notification.ExtraTitle)} | {n.Extras.GetString(Notification.ExtraText)}".ReplaceLineEndings(" "));
                break;
            case "toasts": lock (Phone.Toasts) Phone.Toasts.ToList().ForEach(t => Show($"toast: {t}")); break;
            case "sent": Phone.SentSms.ToList().ForEach(s => Show($"sms-sent {s.To}: {s.Text}")); break;
            case "device":
                foreach (var line in Phone.DeviceState()) Show($"device: {line}");
                foreach (var alarm in Phone.Service<AlarmManager>().Scheduled)
                    Show($"device: alarm in {(alarm.TriggerAtMillis - Android.OS.SystemClock.ElapsedRealtime()) / 1000}s {alarm.Operation.Intent.Action ?? alarm.Operation.Intent.Component?.ClassName}");
                break;
            case "prefs":
                foreach (var (key, value) in new SharedPreferencesFile($"{Phone.PackageName}_preferences").All!.OrderBy(p => p.Key, StringComparer.Ordinal))
                    Show($"{key} = {(value is bool b ? b ? "true" : "false" : Convert.ToString(value, CultureInfo.InvariantCulture))}");
                break;
            case "broadcast": Phone.SendBroadcast(Broadcast(Rest(1))); break;
            case "server": Server(words); break;
            default: throw new ArgumentException($"unknown command: {words[0]}");
        }
    }

    static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

    // `broadcast <action>|<receiver class> [--es <key> <text>] [--el <key> <number>]`: the extras as `adb shell am broadcast` takes them.
    static Intent Broadcast(string text)
    {
        var parts = text.Split(" --");
        var receiver = Phone.App!.GetTypes().FirstOrDefault(t => t.Name == parts[0] && typeof(BroadcastReceiver).IsAssignableFrom(t));
        var intent = receiver is null ? new Intent(parts[0]) : new Intent(Application.Context, receiver);
        foreach (var extra in parts.Skip(1).Select(p => p.Split(' ', 3)))
            if (extra[0] == "el") intent.PutExtra(extra[1], long.Parse(extra[2])); else intent.PutExtra(extra[1], extra[2]);
        return intent;
    }

    // `server version <code>|off`, `server logs on|off|refuse <n>|slow <ms>`, `server logs` (what the collector received).
    void Server(string[] words)
    {
        (LocalHttpServer server, string name) = words[1] == "version" ? ((LocalHttpServer)_versions, VersionServer.HostName) : (_logs, "logs.example");
        switch (words.ElementAtOrDefault(2))
        {
            case "off": server.Stop(); Phone.Routes.TryRemove(name, out _); return;
            case null when server == _logs: _logs.Lines.ToList().ForEach(l => Show($"log: {l}")); return;
            case "refuse": _logs.RefuseNext = int.Parse(words[3]); return;
            case "slow": _logs.DelayMs = int.Parse(words[3]); return;
            case { } code when server == _versions: _versions.LastVersionCode = code; break;
        }
        if (server.Port == 0 || !Phone.Routes.ContainsKey(name)) Phone.Routes[name] = $"127.0.0.1:{server.Start()}";
        Phone.Print("server", $"{name} on {Phone.Routes[name]}");
    }
}
