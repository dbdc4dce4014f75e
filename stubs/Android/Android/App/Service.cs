// Stands in for Android.App.Service: started once by the component runtime, OnStartCommand per start, foreground notification.
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public abstract partial class Service : ContextWrapper
    {
        internal int LastStartId;
        int _foregroundId;

        public abstract IBinder? OnBind(Intent? intent);
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent? intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public virtual void OnDestroy() { }

        public void StartForeground(int id, Notification notification)
        {
            _foregroundId = id;
            AndroidStandIn.Phone.Service<NotificationManager>().Notify(id, notification);
        }

        public void StopForeground(StopForegroundFlags flags)
        {
            if (flags.HasFlag(StopForegroundFlags.Remove)) AndroidStandIn.Phone.Service<NotificationManager>().Cancel(_foregroundId);
        }

        public void StopSelf() => AndroidStandIn.Phone.Post(() => AndroidStandIn.Phone.StopService(GetType()));

        public bool StopSelfResult(int startId)
        {
            if (startId != LastStartId) return false;
            StopSelf();
            return true;
        }
    }

    /// <summary>
    /// Only Sticky and NotSticky exist here, with Android's values; the platform also defines
    /// StickyCompatibility (0) and RedeliverIntent (3).
    /// </summary>
    public enum StartCommandResult { Sticky = 1, NotSticky = 2 }
    [System.Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }
    [System.Flags] public enum StopForegroundFlags { Remove = 1 }
}
