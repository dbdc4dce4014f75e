// Stands in for Java.Text.SimpleDateFormat: formats a Date in the phone's time zone and locale.
namespace Java.Text
{
    public partial class SimpleDateFormat : Java.Lang.Object
    {
        readonly string _pattern;
        public SimpleDateFormat(string pattern) { _pattern = pattern; }

        // The pattern letters the app uses (d M y H m s) mean the same in a .NET custom format.
        public string Format(Java.Util.Date date) => System.DateTimeOffset.FromUnixTimeMilliseconds(date.Time).ToLocalTime()
            .ToString(_pattern, new System.Globalization.CultureInfo(AndroidStandIn.Phone.LocaleTag));
    }
}
