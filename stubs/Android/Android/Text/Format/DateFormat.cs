// Stands in for Android.Text.Format.DateFormat: the 24-hour clock setting follows the phone's locale.
namespace Android.Text.Format
{
    public partial class DateFormat : Java.Lang.Object
    {
        public static bool Is24HourFormat(Android.Content.Context? context) => !AndroidStandIn.Phone.Culture.DateTimeFormat.ShortTimePattern.Contains('t');
    }
}
