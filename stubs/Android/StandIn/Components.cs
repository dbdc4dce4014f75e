// Stands in for the phone's component runtime (ActivityManager, settings): manifest, Application, activity stack, services, broadcasts, permissions.
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Service.Notification;

namespace AndroidStandIn
{
    public static partial class Phone
    {
        static readonly Handler _main = new(Looper.MainLooper!);
        static Activity? _shown;
        static System.Action<string?>? _pick;
        static int _otherNotificationId;

        public static Assembly? App { get; private set; }
        // Where the app's AndroidManifest.xml and Resources/ were copied (next to its assembly).
        public static string AppDir { get; set; } = System.AppContext.BaseDirectory;
        public static string? VersionName { get; private set; }
        public static readonly HashSet<string> DeclaredPermissions = new();
        public static readonly HashSet<string> GrantedPermissions = new();
        public static readonly HashSet<string> DeniedPermissions = new();
        public static readonly Dictionary<string, string> SecureSettings = new();

        public static readonly List<Activity> Activities = new();
        public static Activity? TopActivity => Activities.LastOrDefault();
        public static readonly Dictionary<System.Type, Android.App.Service> Services = new();
        public static readonly List<StatusBarNotification> OtherNotifications = new();
        public static readonly List<(string To, string Text)> SentSms = new();
        public static bool ScreenOn { get; set; } = true;
        public static bool BrowserInstalled { get; set; } = true;
        public static bool Locked { get; set; }
        public static string? OwnNumber { get; set; }
        public static CultureInfo Culture => CultureInfo.GetCultureInfo(LocaleTag);

        // A system service by its class (GetSystemService(Class)): the same instance as Service<T>().
        public static object Service(System.Type type)
        {
            lock (_services) return _services.TryGetValue(type, out var s) ? s : _services[type] = System.Activator.CreateInstance(type)!;
        }

        // Runs on the main thread after what runs now, as the system delivers its calls.
        public static void Post(System.Action action) => _main.Post(action);

        // Starts the app's process: reads its manifest, creates its Application, launches the MainLauncher activity
        // (unless the process starts for something else, such as a notification's tap).
        public static void Boot(Assembly app, bool launch = true)
        {
            App = app;
            AppDir = Path.GetDirectoryName(app.Location)!;
            Looper.MainThread ??= Thread.CurrentThread;

            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(Path.Combine(AppDir, "AndroidManifest.xml")).Root!;
            PackageName = (string?)manifest.Attribute("package") ?? PackageName;
            VersionName = (string?)manifest.Attribute(android + "versionName");
            DeclaredPermissions.Clear();
            DeclaredPermissions.UnionWith(manifest.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name")!));
            LoadState();

            // Without an [Application] attribute, any non-abstract Application subclass in the
            // assembly is taken, whereas Android creates only the class the manifest names.
            var type = Types<Application>().FirstOrDefault(t => t.IsDefined(typeof(ApplicationAttribute))) ?? Types<Application>().FirstOrDefault();
            var application = type is null ? new Application()
                : (Application)System.Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
                    new object[] { System.IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }, null)!;
            Application.Context = application;
            application.OnCreate();
            if (launch) StartActivity(new Intent(application, Types<Activity>().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)));
            Looper.MainLooper!.RunDue();
        }

        static IEnumerable<System.Type> Types<T>() => (App?.GetTypes() ?? []).Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract);
        static IEnumerable<string?> Actions(System.Type t) => t.GetCustomAttributes<IntentFilterAttribute>().SelectMany(f => f.Actions);
        static string ClassName(System.Type t) => t.GetCustomAttribute<ServiceAttribute>()?.Name ?? t.GetCustomAttribute<ActivityAttribute>()?.Name ?? t.FullName!;

        // ---- activities: a back stack whose top is resumed ----

        // A web link with no browser on the phone: nothing resolves it, the caller gets ActivityNotFoundException at once.
        public static void StartActivity(Intent intent)
        {
            // Only web links throw here, and only when no browser is installed. Any other intent
            // nothing resolves goes to OpenSystemScreen, whereas Android throws
            // ActivityNotFoundException for every intent that no activity handles.
            if (!BrowserInstalled && intent.Action == Intent.ActionView && intent.Data?.Scheme is "http" or "https") throw new ActivityNotFoundException();
            Post(() => Launch(new Intent(intent))); // the activity gets its own copy, as Android parcels the intent
        }

        static void Launch(Intent intent)
        {
            var type = intent.ComponentType ?? Types<Activity>().FirstOrDefault(t => Actions(t).Contains(intent.Action));
            if (type is null) { OpenSystemScreen(intent); return; }
            var singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop;
            var existing = Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            if (existing is not null && intent.Flags.HasFlag(ActivityFlags.ClearTop))
                foreach (var above in Activities.Skip(Activities.IndexOf(existing) + (singleTop ? 1 : 0)).Reverse().ToList()) Destroy(above, false);

            var top = TopActivity;
            if (singleTop && top is not null && top.GetType() == type && !top.IsFinishing)
            {
                if (top.Resumed) top.PerformPause();
                top.PerformNewIntent(intent);
                Bring(top);
                return;
            }
            if (top is { Resumed: true }) top.PerformPause();
            var activity = (Activity)System.Activator.CreateInstance(type)!;
            activity.Attach(intent);
            Activities.Add(activity);
            activity.PerformCreate();
            if (activity.IsFinishing) { Destroy(activity); return; }
            Bring(activity);
            if (top is not null && !top.IsDestroyed && top != TopActivity)
            {
                if (top.Started) top.PerformStop();
                if (top.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Destroy(top);
            }
        }

        // Finishes an activity: pause, bring back the one below (when it was on top), stop, destroy.
        internal static void Destroy(Activity activity, bool bringBelow = true)
        {
            if (activity.IsDestroyed) return;
            activity.IsFinishing = true;
            var wasTop = activity == TopActivity;
            if (activity.Resumed) activity.PerformPause();
            Activities.Remove(activity);
            if (wasTop && bringBelow) Bring(TopActivity);
            if (activity.Started) activity.PerformStop();
            activity.PerformDestroy();
        }

        static void Bring(Activity? activity)
        {
            if (activity != _shown) Print("activity", activity?.GetType().Name ?? "home");
            _shown = activity;
            if (activity is null || activity.Resumed) return;
            if (!activity.Started) activity.PerformStart();
            activity.PerformResume();
        }

        // The back key goes to the top activity; its default key-up handling calls OnBackPressed.
        public static void Back()
        {
            if (TopActivity is not { } top) return;
            // The key event passed is null, while Android always passes a KeyEvent, so code that
            // reads its RepeatCount meets null here.
            top.OnKeyDown(Android.Views.Keycode.Back, null);
            top.OnKeyUp(Android.Views.Keycode.Back, null);
        }

        // Screens of the phone itself: web links open the browser; on a settings screen the user switches on what the app asks for.
        // The app's activity stops meanwhile and comes back when these screens are done.
        static void OpenSystemScreen(Intent intent)
        {
            if (TopActivity is { Resumed: true } top)
            {
                top.PerformPause();
                top.PerformStop();
                _shown = null;
                Post(() => Bring(TopActivity));
            }
            if (intent.Action == Intent.ActionView && intent.Data?.Scheme is "http" or "https") { Print("browser", intent.Data.ToString()!); return; }
            Print("activity", $"{intent.Action} {intent.Data}".Trim());
            if (SettingsScreens.TryGetValue(intent.Action ?? "", out var permission)) Request(new[] { permission });
            else if (intent.Action == Settings.ActionNotificationListenerSettings)
                EnableServices("enabled_notification_listeners", t => typeof(NotificationListenerService).IsAssignableFrom(t));
            else if (intent.Action == Settings.ActionAccessibilitySettings)
                EnableServices("enabled_accessibility_services", t => t.GetCustomAttribute<ServiceAttribute>()?.Permission == "android.permission.BIND_ACCESSIBILITY_SERVICE");
        }

        /// <summary>
        /// Opening any of these screens grants the mapped permission at once if the manifest
        /// declares it, whereas on Android the user decides on that screen. The app-details screen
        /// stands only for background location here.
        /// </summary>
        static readonly Dictionary<string, string> SettingsScreens = new()
        {
            [Settings.ActionManageOverlayPermission] = Android.Manifest.Permission.SystemAlertWindow,
            [Settings.ActionNotificationPolicyAccessSettings] = Android.Manifest.Permission.AccessNotificationPolicy,
            [Settings.ActionManageAppUseFullScreenIntent] = Android.Manifest.Permission.UseFullScreenIntent,
            [Settings.ActionManageAppAllFilesAccessPermission] = Android.Manifest.Permission.ManageExternalStorage,
            [Settings.ActionApplicationDetailsSettings] = Android.Manifest.Permission.AccessBackgroundLocation,
        };

        static void EnableServices(string setting, System.Func<System.Type, bool> which)
        {
            var enabled = SecureSettings.GetValueOrDefault(setting)?.Split(':').ToList() ?? new List<string>();
            // Every matching service of the app is switched on without the user choosing, unlike
            // Android's settings screen, where each one is enabled by hand.
            foreach (var name in Types<Android.App.Service>().Where(which).Select(t => $"{PackageName}/{ClassName(t)}").Except(enabled).ToList())
            {
                enabled.Add(name);
                Print("permission", $"{setting} {name}");
            }
            SecureSettings[setting] = string.Join(":", enabled);
            SaveState();
        }

        // ---- permissions: the user allows what the manifest declares ----

        public static bool IsGranted(string permission) { lock (GrantedPermissions) return GrantedPermissions.Contains(permission) || NormalPermissions.Contains(permission) && DeclaredPermissions.Contains(permission); }

        // Android grants the declared normal-protection permissions at install time, without asking.
        static readonly HashSet<string> NormalPermissions = new()
        {
            "android.permission.INTERNET", "android.permission.ACCESS_NETWORK_STATE", "android.permission.ACCESS_WIFI_STATE", "android.permission.VIBRATE",
            "android.permission.WAKE_LOCK", "android.permission.DISABLE_KEYGUARD", "android.permission.RECEIVE_BOOT_COMPLETED", "android.permission.FLASHLIGHT",
            "android.permission.FOREGROUND_SERVICE", "android.permission.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS", "android.permission.REQUEST_COMPANION_RUN_IN_BACKGROUND",
        };

        internal static Permission[] Request(string[] permissions)
        {
            var results = permissions.Select(p =>
            {
                lock (GrantedPermissions)
                {
                    if (GrantedPermissions.Contains(p)) return Permission.Granted;
                    // Every declared permission is allowed with no dialog, whereas Android asks
                    // the user, who may refuse.
                    var granted = DeclaredPermissions.Contains(p);
                    (granted ? GrantedPermissions : DeniedPermissions).Add(p);
                    Print("permission", $"{p} {(granted ? "granted" : "denied")}");
                    return granted ? Permission.Granted : Permission.Denied;
                }
            }).ToArray();
            SaveState();
            return results;
        }

        // Granted permissions and secure settings outlive the app's process, until its data is cleared.
        static void SaveState()
        {
            var dir = EnsureDir(".phone");
            lock (GrantedPermissions) File.WriteAllLines(Path.Combine(dir, "permissions"), GrantedPermissions);
            File.WriteAllLines(Path.Combine(dir, "secure"), SecureSettings.Select(s => $"{s.Key}={s.Value}"));
        }

        static void LoadState()
        {
            var dir = EnsureDir(".phone");
            GrantedPermissions.Clear(); DeniedPermissions.Clear(); SecureSettings.Clear();
            if (File.Exists(Path.Combine(dir, "permissions"))) GrantedPermissions.UnionWith(File.ReadAllLines(Path.Combine(dir, "permissions")));
            if (File.Exists(Path.Combine(dir, "secure")))
                foreach (var line in File.ReadAllLines(Path.Combine(dir, "secure"))) SecureSettings[line[..line.IndexOf('=')]] = line[(line.IndexOf('=') + 1)..];
        }

        // ---- services: created once, OnStartCommand per start ----

        public static ComponentName? StartService(Intent intent)
        {
            var type = intent.ComponentType ?? Types<Android.App.Service>().FirstOrDefault(t => Actions(t).Contains(intent.Action));
            if (type is null) return null;
            Post(() =>
            {
                var service = Running(type);
                service.OnStartCommand(intent, 0, ++service.LastStartId);
            });
            return new ComponentName(PackageName, ClassName(type));
        }

        static Android.App.Service Running(System.Type type)
        {
            if (Services.TryGetValue(type, out var service)) return service;
            service = (Android.App.Service)System.Activator.CreateInstance(type)!;
            Services[type] = service;
            service.OnCreate();
            return service;
        }

        // A stopped service is destroyed and its foreground notification goes away.
        public static void StopService(System.Type type)
        {
            if (!Services.Remove(type, out var service)) return;
            service.OnDestroy();
            service.StopForeground(StopForegroundFlags.Remove);
        }

        // ---- broadcasts: the receivers named by the intent's component or by an [IntentFilter] action ----

        public static void SendBroadcast(Intent intent) => Post(() =>
        {
            var receivers = intent.ComponentType is { } type ? new[] { type } : Types<BroadcastReceiver>().Where(t => Actions(t).Contains(intent.Action));
            foreach (var receiver in receivers.ToList()) ((BroadcastReceiver)System.Activator.CreateInstance(receiver)!).OnReceive(Application.Context, intent);
        });

        // An SMS arrives: the SMS_RECEIVED broadcast carries it, a long text in the parts the network splits it into
        // (153 characters each past 160, or 67 past 70 when a character needs UCS-2).
        public static void ReceiveSms(string from, string text)
        {
            var ascii = text.All(char.IsAscii);
            // ASCII stands in for the GSM 7-bit alphabet here. Accented letters that GSM holds
            // therefore count as UCS-2, and escaped characters such as braces count as one
            // character. For example, 200 ASCII characters give size 153 and parts of 153 and 47.
            var size = text.Length <= (ascii ? 160 : 70) ? text.Length : ascii ? 153 : 67;
            var intent = new Intent(Telephony.Sms.Intents.SmsReceivedAction);
            intent.ExtrasStore.Put("pdus", text.Length == 0 ? new[] { new Android.Telephony.SmsMessage(from, text) }
                : text.Chunk(size).Select(part => new Android.Telephony.SmsMessage(from, new string(part))).ToArray());
            SendBroadcast(intent);
        }

        // ---- notifications ----

        // Taps the app's notification: its content intent runs; an auto-cancel notification goes away.
        public static bool TapNotification(int id)
        {
            var manager = Service<NotificationManager>();
            if (!manager.Active.TryGetValue(id, out var notification)) return false;
            notification.ContentIntent?.Send();
            if (notification.Flags.HasFlag(NotificationFlags.AutoCancel)) manager.Cancel(id);
            return true;
        }

        // Another app posts a notification: the enabled notification listeners see it.
        public static void PostNotification(string package, string title, string text)
        {
            var notification = new Notification();
            notification.Extras!.PutString(Notification.ExtraTitle, title);
            notification.Extras.PutString(Notification.ExtraText, text);
            var sbn = new StatusBarNotification(package, ++_otherNotificationId, notification);
            OtherNotifications.Add(sbn);
            // Listeners get the call at once, inside this method, whereas Android delivers it
            // later on the listener's main thread.
            foreach (var listener in Listeners()) listener.OnNotificationPosted(sbn);
        }

        public static void RemoveNotifications(string package) => RemoveNotifications(n => n.PackageName == package);

        internal static void RemoveNotifications(System.Func<StatusBarNotification, bool> which)
        {
            foreach (var sbn in OtherNotifications.Where(which).ToList())
            {
                OtherNotifications.Remove(sbn);
                foreach (var listener in Listeners()) listener.OnNotificationRemoved(sbn);
            }
        }

        static List<NotificationListenerService> Listeners()
        {
            var enabled = SecureSettings.GetValueOrDefault("enabled_notification_listeners")?.Split(':') ?? [];
            return Types<NotificationListenerService>().Where(t => enabled.Contains($"{PackageName}/{ClassName(t)}")).Select(t => (NotificationListenerService)Running(t)).ToList();
        }

        // ---- pickers: the app waits for the host's `pick <value>`; `back` cancels (null: nothing picked) ----

        public static void AwaitPick(string what, System.Action<string?> answer)
        {
            _pick = answer;
            Print("activity", $"pick {what}".Trim());
        }

        public static bool Pick(string? value)
        {
            var answer = Interlocked.Exchange(ref _pick, null);
            if (answer is not null && value is null) Print("activity", TopActivity?.GetType().Name ?? "home");
            answer?.Invoke(value);
            return answer is not null;
        }
    }
}
