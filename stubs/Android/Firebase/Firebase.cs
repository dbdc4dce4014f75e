// Stands in for Firebase (App, Analytics, Crashlytics): plain objects that take the calls and keep what they were given.
namespace Firebase
{
    public partial class FirebaseApp : Java.Lang.Object
    {
        static FirebaseApp? _instance;
        public static FirebaseApp? InitializeApp(Android.Content.Context context) => _instance ??= new FirebaseApp();
    }
}

namespace Firebase.Analytics
{
    public partial class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics Instance = new();
        public static FirebaseAnalytics GetInstance(Android.Content.Context context) => Instance;

        public readonly List<string> Events = new();
        /// <summary>
        /// Only the event name is kept and the bundle is dropped, while Firebase logs the event
        /// with its parameters.
        /// </summary>
        public void LogEvent(string name, Android.OS.Bundle? @params) { lock (Events) Events.Add(name); }
    }
}

namespace Firebase.Crashlytics
{
    public partial class FirebaseCrashlytics : Java.Lang.Object
    {
        public static FirebaseCrashlytics? Instance { get; } = new();

        public bool CollectionEnabled { get; private set; } = true;
        public readonly List<Java.Lang.Throwable> Recorded = new();
        public int SentReports { get; private set; }

        public void SetCrashlyticsCollectionEnabled(Java.Lang.Boolean? enabled) => CollectionEnabled = enabled?.BooleanValue ?? true;
        public void RecordException(Java.Lang.Throwable throwable) { lock (Recorded) Recorded.Add(throwable); }
        public void RecordException(Java.Lang.Throwable throwable, CustomKeysAndValues keysAndValues) => RecordException(throwable);
        public void SendUnsentReports() { lock (Recorded) SentReports = Recorded.Count; }
    }

    public partial class CustomKeysAndValues : Java.Lang.Object
    {
        public readonly Dictionary<string, string> Values;
        CustomKeysAndValues(Dictionary<string, string> values) { Values = values; }

        public partial class Builder : Java.Lang.Object
        {
            readonly Dictionary<string, string> _values = new();
            public Builder PutString(string key, string value) { _values[key] = value; return this; }
            public CustomKeysAndValues Build() => new(new(_values));
        }
    }
}
