// Stands in for Java.Util Locale and Date: the phone's locale (Phone.LocaleTag, cs-CZ unless the host says otherwise) and a point in time.
namespace Java.Util
{
    public partial class Locale : Java.Lang.Object
    {
        public Locale(string language, string country) { Language = language; Country = country; }
        public static Locale Default => ForLanguageTag(AndroidStandIn.Phone.LocaleTag);
        public static Locale ForLanguageTag(string languageTag)
        {
            var parts = languageTag.Split('-', '_');
            return new(parts[0].ToLowerInvariant(), parts.Length > 1 ? parts[1].ToUpperInvariant() : "");
        }
        public string Language { get; }
        public string Country { get; }
        public override string ToString() => Country == "" ? Language : $"{Language}_{Country}";
    }

    public partial class Date : Java.Lang.Object
    {
        public Date(long date) { Time = date; }
        // Milliseconds since 1970-01-01 UTC.
        public long Time { get; set; }
    }
}
