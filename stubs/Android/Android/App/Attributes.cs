// Stands in for the Android.App / Android.Content manifest attributes; the component runtime reads them as the .NET Android build does.
using Android.Content.PM;

namespace Android.App
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed partial class ActivityAttribute : System.Attribute
    {
        /// <summary>
        /// Holds only some of the .NET Android ActivityAttribute's named properties; the real
        /// attribute also has others, such as Icon and ConfigurationChanges.
        /// </summary>
        public string? Name { get; set; }
        public string? Label { get; set; }
        public string? Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public bool Exported { get; set; }
        public bool NoHistory { get; set; }
        public bool MainLauncher { get; set; }
        public bool Immersive { get; set; }
        public bool StateNotNeeded { get; set; }
        public System.Type? ParentActivity { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed partial class ServiceAttribute : System.Attribute
    {
        public string? Name { get; set; }
        public string? Label { get; set; }
        public string? Permission { get; set; }
        public bool Exported { get; set; }
        public bool Enabled { get; set; }
        public bool IsolatedProcess { get; set; }
        public ForegroundService ForegroundServiceType { get; set; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class IntentFilterAttribute : System.Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public int Priority { get; set; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Assembly)]
    public sealed partial class ApplicationAttribute : System.Attribute { }
}

namespace Android.Content
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public sealed partial class BroadcastReceiverAttribute : System.Attribute
    {
        public string? Label { get; set; }
        public string? Permission { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }
}
