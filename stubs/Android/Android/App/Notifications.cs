// Stands in for Android.App notifications: Notification, NotificationChannel, NotificationManager (keeps the active ones) and PendingIntent.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public partial class Notification : Java.Lang.Object
    {
        public const string ExtraTitle = "android.title";
        public const string ExtraText = "android.text";
        public const string ExtraBigText = "android.bigText";

        public Bundle? Extras { get; } = new();
        public string? ChannelId { get; set; }
        public int Icon { get; set; }
        public int Priority { get; set; }
        public int Visibility { get; set; }
        public int Defaults { get; set; }
        public string? Category { get; set; }
        public string? Group { get; set; }
        public long[]? Vibrate { get; set; }
        public Android.Net.Uri? Sound { get; set; }
        public NotificationFlags Flags { get; set; }
        public PendingIntent? ContentIntent { get; set; }
        public PendingIntent? FullScreenIntent { get; set; }
    }

    [System.Flags] public enum NotificationFlags { OngoingEvent = 2, OnlyAlertOnce = 8, AutoCancel = 16 }

    public partial class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string? name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string? Name { get; }
        public NotificationImportance Importance { get; }
        public string? Description { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public Android.Net.Uri? Sound { get; private set; }
        public bool VibrationEnabled { get; private set; }
        public long[]? VibrationPattern { get; private set; }
        public void SetSound(Android.Net.Uri? sound, Android.Media.AudioAttributes? audioAttributes) => Sound = sound;
        public void EnableVibration(bool vibration) => VibrationEnabled = vibration;
        public void SetVibrationPattern(long[]? pattern) => VibrationPattern = pattern;
    }

    public enum NotificationImportance { Low = 2, Default = 3, High = 4 }
    public enum NotificationVisibility { Public = 1 }
    public enum InterruptionFilter { All = 1 }

    public partial class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> _channels = new();
        readonly SortedDictionary<int, Notification> _active = new();

        // The notifications in the shade, by id (for the host's `notifications`).
        public IReadOnlyDictionary<int, Notification> Active { get { lock (_active) return new SortedDictionary<int, Notification>(_active); } }

        public NotificationChannel? GetNotificationChannel(string id) { lock (_channels) return _channels.GetValueOrDefault(id); }
        /// <summary>
        /// Recreating an existing id keeps the first channel unchanged here; Android updates its
        /// name and description and may lower its importance.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { lock (_channels) _channels.TryAdd(channel.Id, channel); }

        // Without POST_NOTIFICATIONS nothing shows; a full-screen intent opens its activity when the screen is off or locked.
        public void Notify(int id, Notification notification)
        {
            if (!AndroidStandIn.Phone.IsGranted(Android.Manifest.Permission.PostNotifications)) return;
            lock (_active) _active[id] = notification;
            var text = $"{notification.Extras!.GetString(Notification.ExtraTitle)} | {notification.Extras.GetString(Notification.ExtraText)}";
            AndroidStandIn.Phone.Print($"notification {id}", text.ReplaceLineEndings(" "));
            if (notification.FullScreenIntent is { } fullScreen && (!AndroidStandIn.Phone.ScreenOn || AndroidStandIn.Phone.Locked)) fullScreen.Send();
        }

        public void Cancel(int id)
        {
            bool removed;
            lock (_active) removed = _active.Remove(id);
            if (removed) AndroidStandIn.Phone.Print($"notification {id}", "cancelled");
        }

        public Android.Service.Notification.StatusBarNotification[]? GetActiveNotifications() =>
            Active.Select(n => new Android.Service.Notification.StatusBarNotification(AndroidStandIn.Phone.PackageName, n.Key, n.Value)).ToArray();

        public bool IsNotificationPolicyAccessGranted => AndroidStandIn.Phone.IsGranted(Android.Manifest.Permission.AccessNotificationPolicy);
        public bool CanUseFullScreenIntent() => AndroidStandIn.Phone.IsGranted(Android.Manifest.Permission.UseFullScreenIntent);

        public InterruptionFilter CurrentInterruptionFilter { get; private set; } = InterruptionFilter.All;
        /// <summary>
        /// The filter is set without checking notification policy access; Android throws a
        /// SecurityException when the app lacks that access.
        /// </summary>
        public void SetInterruptionFilter(InterruptionFilter interruptionFilter)
        {
            CurrentInterruptionFilter = interruptionFilter;
            AndroidStandIn.Phone.Print("device", $"do-not-disturb {interruptionFilter}");
        }
    }

    // Keeps a copy of its Intent; Send() starts the activity or sends the broadcast.
    public sealed partial class PendingIntent : Java.Lang.Object
    {
        readonly bool _broadcast;
        PendingIntent(Intent intent, int requestCode, bool broadcast) { Intent = new Intent(intent); RequestCode = requestCode; _broadcast = broadcast; }
        public Intent Intent { get; }
        public int RequestCode { get; }
        internal string Key => $"{_broadcast}|{RequestCode}|{Intent.FilterKey}";

        /// <summary>
        /// Context and flags are ignored, and each call makes a new object with a copy of the
        /// intent. Android returns one token for equal requests and applies UpdateCurrent or
        /// CancelCurrent to it.
        /// </summary>
        public static PendingIntent? GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new(intent, requestCode, false);
        public static PendingIntent? GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new(intent, requestCode, true);

        public void Send()
        {
            if (_broadcast) AndroidStandIn.Phone.SendBroadcast(Intent);
            else AndroidStandIn.Phone.StartActivity(Intent);
        }
    }

    [System.Flags] public enum PendingIntentFlags { Immutable = 0x04000000, UpdateCurrent = 0x08000000, CancelCurrent = 0x10000000 }
}
