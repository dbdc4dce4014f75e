// Stands in for Android.Content.Res: strings and colours from the app's Resources/values/*.xml, the configuration, styled attributes.
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        Dictionary<int, (string Type, string Name)>? _names;
        Dictionary<string, string>? _values;

        // id -> (type, name), from the constants in the nested classes of the designer's Resource class.
        Dictionary<int, (string Type, string Name)> Names => _names ??= LoadNames();
        static Dictionary<int, (string, string)> LoadNames()
        {
            const string name = "_Microsoft.Android.Resource.Designer.Resource";
            var designer = System.Type.GetType(name + ", _Microsoft.Android.Resource.Designer")
                ?? System.AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t is not null);
            var names = new Dictionary<int, (string, string)>();
            foreach (var kind in designer?.GetNestedTypes().Where(k => k.Name != "Styleable") ?? [])
                foreach (var f in kind.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                    names.TryAdd((int)f.GetRawConstantValue()!, (kind.Name switch { "Attribute" => "attr", "Dimension" => "dimen", var k => k.ToLowerInvariant() }, f.Name));
            return names;
        }

        // "type/name" -> raw value, from Resources/values/*.xml next to the app's assembly.
        Dictionary<string, string> Values => _values ??= LoadValues();
        static Dictionary<string, string> LoadValues()
        {
            var values = new Dictionary<string, string>();
            var dir = System.IO.Path.Combine(AndroidStandIn.Phone.AppDir, "Resources", "values");
            foreach (var file in System.IO.Directory.Exists(dir) ? System.IO.Directory.GetFiles(dir, "*.xml") : [])
                foreach (var e in XDocument.Load(file).Root!.Elements())
                    if (e.Attribute("name") is { } n) values[$"{e.Name.LocalName}/{n.Value}"] = e.Value;
            return values;
        }

        string? Value(int id) => Names.TryGetValue(id, out var n) ? Resolve($"{n.Type}/{n.Name}") : null;
        string? Resolve(string key)
        {
            var v = Values.GetValueOrDefault(key)?.Trim();
            return v is not null && v.StartsWith('@') && v.Contains('/') && !v.StartsWith("@android:") ? Resolve(v[1..]) : v;
        }

        public string GetResourceEntryName(int resid) => Names[resid].Name;
        /// <summary>
        /// The defPackage argument is ignored, and a name in the "type/name" form is not split as
        /// Android does. An unknown name gives 0, as it does on Android.
        /// </summary>
        public int GetIdentifier(string name, string? defType, string? defPackage) => Names.FirstOrDefault(n => n.Value.Type == defType && n.Value.Name == name).Key;

        /// <summary>
        /// An unknown id gives an empty string here, where Android throws
        /// Resources.NotFoundException.
        /// </summary>
        public string GetString(int id) => Unescape(Value(id) ?? "");
        public string GetString(int id, params object[] formatArgs) => JavaFormat(GetString(id), formatArgs);
        /// <summary>
        /// The theme is ignored. An unknown id, or a value that does not start with '#', gives 0
        /// here, where Android throws Resources.NotFoundException.
        /// </summary>
        public int GetColor(int id, Theme? theme) => ParseColor(Value(id));

        public Configuration? Configuration { get; } = new();
        public Android.Util.DisplayMetrics? DisplayMetrics { get; } = new();

        public sealed partial class Theme : Java.Lang.Object { }

        // aapt's rules: quoted text keeps its spaces, other runs of white space become one; backslash escapes.
        static string Unescape(string s)
        {
            s = s.Trim();
            s = s.Length >= 2 && s[0] == '"' && s[^1] == '"' ? s[1..^1] : Regex.Replace(s, @"\s+", " ");
            return Regex.Replace(s, @"\\(u[0-9a-fA-F]{4}|.)", m => m.Groups[1].Value switch
            {
                "n" => "\n",
                "t" => "\t",
                var u when u.Length == 5 => ((char)System.Convert.ToInt32(u[1..], 16)).ToString(),
                var c => c
            });
        }

        // java.util.Formatter's %s, %d, %f, %x, %%, %n with argument indexes (%1$s), flags and width, in the phone's locale.
        static string JavaFormat(string format, object[] args)
        {
            var culture = AndroidStandIn.Phone.Culture;
            int next = 0;
            return Regex.Replace(format, @"%(?:(\d+)\$)?([-#+ 0,(]*)(\d+)?(?:\.(\d+))?([a-zA-Z%])", m =>
            {
                var conversion = m.Groups[5].Value;
                if (conversion == "%") return "%";
                if (conversion == "n") return "\n";
                var arg = args[m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++];
                var flags = m.Groups[2].Value;
                var text = conversion.ToLowerInvariant() switch
                {
                    "d" => System.Convert.ToInt64(arg).ToString(flags.Contains(',') ? "N0" : "D", culture),
                    "f" => System.Convert.ToDouble(arg).ToString((flags.Contains(',') ? "N" : "F") + (m.Groups[4].Success ? m.Groups[4].Value : "6"), culture),
                    "x" => System.Convert.ToInt64(arg).ToString("x"),
                    _ => arg?.ToString() ?? "null"
                };
                if (char.IsUpper(conversion[0])) text = text.ToUpper(culture);
                if (m.Groups[3].Success)
                {
                    var width = int.Parse(m.Groups[3].Value);
                    text = flags.Contains('-') ? text.PadRight(width) : text.PadLeft(width, flags.Contains('0') ? '0' : ' ');
                }
                return text;
            });
        }

        // #RGB, #ARGB, #RRGGBB, #AARRGGBB as an ARGB int.
        static int ParseColor(string? value)
        {
            if (value is null || !value.StartsWith('#')) return 0;
            var hex = value[1..];
            if (hex.Length <= 4) hex = string.Concat(hex.Select(c => $"{c}{c}"));
            if (hex.Length == 6) hex = "FF" + hex;
            return unchecked((int)System.Convert.ToUInt32(hex, 16));
        }
    }

    public partial class Configuration : Java.Lang.Object
    {
        public Android.OS.LocaleList? Locales => new(Java.Util.Locale.Default);
    }

    public partial class ColorStateList : Java.Lang.Object
    {
        ColorStateList(int color) { DefaultColor = color; }
        public int DefaultColor { get; }
        public static ColorStateList ValueOf(int color) => new(color);
    }

    // Styled attributes of a custom view: the app's layouts set none, so each read gives its default.
    public partial class TypedArray : Java.Lang.Object
    {
        public Android.Graphics.Color GetColor(int index, int defValue) => new(defValue);
        public int GetDimensionPixelSize(int index, int defValue) => defValue;
        public Android.Graphics.Drawables.Drawable? GetDrawable(int index) => null;
        public void Recycle() { }
    }
}
