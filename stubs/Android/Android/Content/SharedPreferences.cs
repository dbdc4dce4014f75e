// Stands in for Android.Content SharedPreferences: typed key/value files under <data>/shared_prefs/<name>.xml, in Android's XML form.
using System.Globalization;
using System.Xml.Linq;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    public partial interface ISharedPreferences
    {
        IDictionary<string, object?>? All { get; }
        bool Contains(string? key);
        bool GetBoolean(string? key, bool defValue);
        float GetFloat(string? key, float defValue);
        int GetInt(string? key, int defValue);
        long GetLong(string? key, long defValue);
        string? GetString(string? key, string? defValue);
        ISharedPreferencesEditor? Edit();
    }

    public partial interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor? PutBoolean(string? key, bool value);
        ISharedPreferencesEditor? PutFloat(string? key, float value);
        ISharedPreferencesEditor? PutInt(string? key, int value);
        ISharedPreferencesEditor? PutLong(string? key, long value);
        ISharedPreferencesEditor? PutString(string? key, string? value);
        ISharedPreferencesEditor? Remove(string? key);
        void Apply();
    }

    public abstract partial class Context
    {
        /// <summary>
        /// Each call returns a new instance over the same file, where Android returns one cached
        /// instance per name. The mode is ignored.
        /// </summary>
        public ISharedPreferences? GetSharedPreferences(string? name, FileCreationMode mode) => new AndroidStandIn.SharedPreferencesFile(name ?? "null");
    }
}

namespace AndroidStandIn
{
    // One preferences file; every read loads the file, so a cleared data folder is seen at once.
    public partial class SharedPreferencesFile : Java.Lang.Object, Android.Content.ISharedPreferences
    {
        static readonly object Sync = new();
        readonly string _name;
        public SharedPreferencesFile(string name) { _name = name; }
        string FilePath => System.IO.Path.Combine(Phone.EnsureDir("shared_prefs"), _name + ".xml");

        public IDictionary<string, object?>? All => Load();
        public bool Contains(string? key) => Load().ContainsKey(key!);
        public bool GetBoolean(string? key, bool defValue) => Get(key, defValue);
        public float GetFloat(string? key, float defValue) => Get(key, defValue);
        public int GetInt(string? key, int defValue) => Get(key, defValue);
        public long GetLong(string? key, long defValue) => Get(key, defValue);
        public string? GetString(string? key, string? defValue) => Get(key, defValue);
        public Android.Content.ISharedPreferencesEditor? Edit() => new Editor(this);

        // A value stored with another type fails as Java's ClassCastException does.
        T Get<T>(string? key, T defValue)
        {
            if (!Load().TryGetValue(key!, out var value)) return defValue;
            return value is T typed ? typed : throw new InvalidCastException($"{value!.GetType().Name} cannot be cast to {typeof(T).Name}");
        }

        Dictionary<string, object?> Load()
        {
            lock (Sync)
            {
                var map = new Dictionary<string, object?>();
                if (!System.IO.File.Exists(FilePath)) return map;
                foreach (var e in XDocument.Load(FilePath).Root!.Elements())
                {
                    var v = (string?)e.Attribute("value");
                    map[(string)e.Attribute("name")!] = e.Name.LocalName switch
                    {
                        "boolean" => bool.Parse(v!),
                        "int" => int.Parse(v!, CultureInfo.InvariantCulture),
                        "long" => long.Parse(v!, CultureInfo.InvariantCulture),
                        "float" => float.Parse(v!, CultureInfo.InvariantCulture),
                        _ => e.Value,
                    };
                }
                return map;
            }
        }

        void Save(Action<Dictionary<string, object?>> change)
        {
            lock (Sync)
            {
                var map = Load();
                change(map);
                new XDocument(new XElement("map", map.Select(p => p.Value switch
                {
                    bool b => new XElement("boolean", new XAttribute("name", p.Key), new XAttribute("value", b ? "true" : "false")),
                    int i => new XElement("int", new XAttribute("name", p.Key), new XAttribute("value", i)),
                    long l => new XElement("long", new XAttribute("name", p.Key), new XAttribute("value", l)),
                    float f => new XElement("float", new XAttribute("name", p.Key), new XAttribute("value", f.ToString(CultureInfo.InvariantCulture))),
                    _ => new XElement("string", new XAttribute("name", p.Key), p.Value),
                }))).Save(FilePath);
            }
        }

        public partial class Editor : Java.Lang.Object, Android.Content.ISharedPreferencesEditor
        {
            readonly SharedPreferencesFile _file;
            readonly List<Action<Dictionary<string, object?>>> _changes = new();
            public Editor(SharedPreferencesFile file) { _file = file; }

            Android.Content.ISharedPreferencesEditor Put(string? key, object? value) { _changes.Add(m => m[key!] = value); return this; }
            public Android.Content.ISharedPreferencesEditor? PutBoolean(string? key, bool value) => Put(key, value);
            public Android.Content.ISharedPreferencesEditor? PutFloat(string? key, float value) => Put(key, value);
            public Android.Content.ISharedPreferencesEditor? PutInt(string? key, int value) => Put(key, value);
            public Android.Content.ISharedPreferencesEditor? PutLong(string? key, long value) => Put(key, value);
            public Android.Content.ISharedPreferencesEditor? PutString(string? key, string? value) => value is null ? Remove(key) : Put(key, value);
            public Android.Content.ISharedPreferencesEditor? Remove(string? key) { _changes.Add(m => m.Remove(key!)); return this; }
            /// <summary>
            /// The file is written before Apply returns, where Android's apply updates memory at
            /// once and writes to disk in the background.
            /// </summary>
            public void Apply() { _file.Save(m => _changes.ForEach(c => c(m))); _changes.Clear(); }
        }
    }
}
