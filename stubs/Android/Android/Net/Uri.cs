// Stands in for Android.Net.Uri: an immutable URI parsed from its text (http URLs, file paths, package: and content: URIs).
using System.Text.RegularExpressions;

namespace Android.Net
{
    public abstract partial class Uri : Java.Lang.Object
    {
        public abstract string? Scheme { get; }
        public abstract string? Path { get; }
        public static Uri Parse(string uriString) => new StringUri(uriString);
        public static Uri FromParts(string scheme, string ssp, string? fragment) => new StringUri($"{scheme}:{ssp}{(fragment is null ? "" : "#" + fragment)}");
    }

    sealed partial class StringUri : Uri
    {
        readonly string _text;
        public StringUri(string text) { _text = text; }
        public override string ToString() => _text;
        public override string? Scheme => Regex.Match(_text, "^([a-zA-Z][a-zA-Z0-9+.-]*):") is { Success: true } m ? m.Groups[1].Value : null;

        // Hierarchical URIs and bare paths have a path; opaque ones (package:x) have none.
        public override string? Path
        {
            get
            {
                var rest = Scheme is { } scheme ? _text[(scheme.Length + 1)..] : _text;
                if (Scheme is not null && !rest.StartsWith('/')) return null;
                if (rest.StartsWith("//")) rest = rest.IndexOf('/', 2) is var i and >= 0 ? rest[i..] : "";
                return System.Uri.UnescapeDataString(rest.Split('?', '#')[0]);
            }
        }
    }
}
