// Stands in for Android.Views.Accessibility: an accessibility event of another app's window and the window's node tree.
namespace Android.Views.Accessibility
{
    [System.Flags]
    public enum EventTypes { ViewClicked = 1, WindowStateChanged = 32, NotificationStateChanged = 64, WindowContentChanged = 2048 }

    public partial class AccessibilityEvent : Java.Lang.Object
    {
        public EventTypes EventType { get; set; }
        public string? PackageName { get; set; }
        public AccessibilityNodeInfo? Source { get; set; }

        public static AccessibilityEvent Obtain(EventTypes eventType) => new() { EventType = eventType };
    }

    public partial class AccessibilityNodeInfo : Java.Lang.Object
    {
        readonly List<AccessibilityNodeInfo> _children = new();

        public string? Text { get; set; }
        public int ChildCount => _children.Count;
        /// <summary>
        /// An index past the last child gives null here; Android's getChild throws for an
        /// out-of-range index.
        /// </summary>
        public AccessibilityNodeInfo? GetChild(int index) => index < _children.Count ? _children[index] : null;
        public void AddChild(AccessibilityNodeInfo child) => _children.Add(child);

        public static AccessibilityNodeInfo Obtain() => new();
    }
}
