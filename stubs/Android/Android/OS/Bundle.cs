// Stands in for Android.OS Bundle (typed values), IBinder, Environment and LocaleList.
namespace Android.OS
{
    public sealed partial class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object?> _values = new();
        public Bundle() { }
        public Bundle(Bundle? b) { if (b is not null) PutAll(b); }

        internal object? Get(string key) => _values.GetValueOrDefault(key);
        internal void Put(string key, object? value) => _values[key] = value;

        public void PutAll(Bundle bundle) { foreach (var (k, v) in bundle._values) _values[k] = v; }
        public void PutString(string key, string? value) => _values[key] = value;
        public void PutLong(string key, long value) => _values[key] = value;
        public void PutBoolean(string key, bool value) => _values[key] = value;
        public void Clear() => _values.Clear();

        public string? GetString(string key) => _values.GetValueOrDefault(key) as string;
        public long GetLong(string key) => GetLong(key, 0);
        public long GetLong(string key, long defaultValue) => _values.GetValueOrDefault(key) is long v ? v : defaultValue;
        public bool GetBoolean(string key) => _values.GetValueOrDefault(key) is true;
        public Java.Lang.ICharSequence? GetCharSequence(string key) => _values.GetValueOrDefault(key) is string s ? new Java.Lang.String(s) : null;
    }

    public partial interface IBinder { }

    public static partial class Environment
    {
        public static bool IsExternalStorageManager => AndroidStandIn.Phone.IsGranted(Android.Manifest.Permission.ManageExternalStorage);
    }

    public sealed partial class LocaleList : Java.Lang.Object
    {
        readonly Java.Util.Locale[] _locales;
        public LocaleList(params Java.Util.Locale[] list) { _locales = list; }
        /// <summary>
        /// A negative index throws here, where the real list gives null.
        /// </summary>
        public Java.Util.Locale? Get(int index) => index < _locales.Length ? _locales[index] : null;
    }
}
