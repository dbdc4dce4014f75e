// Stands in for Android.Service.Notification: the listener the phone binds when enabled in settings, and posted notifications.
using Android.Content;
using Android.OS;

namespace Android.Service.Notification
{
    public abstract partial class NotificationListenerService : Android.App.Service
    {
        public override IBinder? OnBind(Intent? intent) => null;
        public virtual void OnNotificationPosted(StatusBarNotification? sbn) { }
        public virtual void OnNotificationRemoved(StatusBarNotification? sbn) { }
        public void CancelNotification(string? key) => AndroidStandIn.Phone.Post(() => AndroidStandIn.Phone.RemoveNotifications(n => n.Key == key));
    }

    public partial class StatusBarNotification : Java.Lang.Object
    {
        public StatusBarNotification(string packageName, int id, Android.App.Notification notification)
        {
            (PackageName, Id, Notification) = (packageName, id, notification);
            // The key fixes user 0, a null tag and uid 10000 for every notification.
            Key = $"0|{packageName}|{id}|null|10000";
        }
        public string? PackageName { get; }
        public int Id { get; }
        public string? Key { get; }
        public Android.App.Notification? Notification { get; }
    }
}
