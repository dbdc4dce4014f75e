// Stands in for AndroidX.Core.App: NotificationCompat (builder and styles), NotificationManagerCompat and ActivityCompat.
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public partial class NotificationCompat : Java.Lang.Object
    {
        public const int PriorityLow = -1;
        public const int PriorityDefault = 0;
        public const int PriorityMax = 2;
        public const int VisibilitySecret = -1;
        public const int VisibilityPublic = 1;
        public const int DefaultAll = -1;
        public const string CategoryService = "service";
        public const string CategoryAlarm = "alarm";

        public partial class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new();
            public Builder(Context context, string channelId) { _notification.ChannelId = channelId; }

            Builder Set(System.Action<Notification> set) { set(_notification); return this; }
            Builder Flag(NotificationFlags flag, bool on) => Set(n => n.Flags = on ? n.Flags | flag : n.Flags & ~flag);

            public Builder SetSmallIcon(int icon) => Set(n => n.Icon = icon);
            public Builder SetContentTitle(string? title) => Set(n => n.Extras!.PutString(Notification.ExtraTitle, title));
            public Builder SetContentText(string? text) => Set(n => n.Extras!.PutString(Notification.ExtraText, text));
            public Builder SetPriority(int pri) => Set(n => n.Priority = pri);
            public Builder SetOngoing(bool ongoing) => Flag(NotificationFlags.OngoingEvent, ongoing);
            /// <summary>
            /// Ignored here, unlike AndroidX, where it marks the notification silent.
            /// </summary>
            public Builder SetSilent(bool silent) => this;
            public Builder SetCategory(string? category) => Set(n => n.Category = category);
            public Builder SetDefaults(int defaults) => Set(n => n.Defaults = defaults);
            public Builder SetVibrate(long[]? pattern) => Set(n => n.Vibrate = pattern);
            public Builder SetSound(Android.Net.Uri? sound) => Set(n => n.Sound = sound);
            /// <summary>
            /// The style is applied at once, so BigText set on it afterwards is lost, whereas
            /// AndroidX applies the style when Build runs.
            /// </summary>
            public Builder SetStyle(Style? style) => Set(n => style?.Apply(n));
            public Builder SetVisibility(int visibility) => Set(n => n.Visibility = visibility);
            public Builder SetOnlyAlertOnce(bool onlyAlertOnce) => Flag(NotificationFlags.OnlyAlertOnce, onlyAlertOnce);
            public Builder SetAutoCancel(bool autoCancel) => Flag(NotificationFlags.AutoCancel, autoCancel);
            public Builder SetContentIntent(PendingIntent? intent) => Set(n => n.ContentIntent = intent);
            /// <summary>
            /// highPriority is ignored here, whereas AndroidX sets the high-priority flag from it.
            /// </summary>
            public Builder SetFullScreenIntent(PendingIntent? intent, bool highPriority) => Set(n => n.FullScreenIntent = intent);
            public Builder SetGroup(string? groupKey) => Set(n => n.Group = groupKey);
            /// <summary>
            /// Each call hands back the same Notification object, so later setter calls change
            /// notifications already built; AndroidX builds a new one each time.
            /// </summary>
            public Notification Build() => _notification;
        }

        public abstract partial class Style : Java.Lang.Object
        {
            internal abstract void Apply(Notification notification);
        }

        public partial class BigTextStyle : Style
        {
            string? _bigText;
            public BigTextStyle BigText(string? cs) { _bigText = cs; return this; }
            internal override void Apply(Notification notification) => notification.Extras!.PutString(Notification.ExtraBigText, _bigText);
        }
    }

    public sealed partial class NotificationManagerCompat : Java.Lang.Object
    {
        static NotificationManager Manager => AndroidStandIn.Phone.Service<NotificationManager>();
        public static NotificationManagerCompat From(Context context) => new();
        public void Notify(int id, Notification notification) => Manager.Notify(id, notification);
        public void Cancel(int id) => Manager.Cancel(id);
    }

    public partial class ActivityCompat : AndroidX.Core.Content.ContextCompat
    {
        // True once the user has refused the permission (the phone refuses what the manifest does not declare).
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission) => AndroidStandIn.Phone.DeniedPermissions.Contains(permission);
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) => activity.RequestPermissions(permissions, requestCode);
    }
}
