// Stands in for Android.Util: Log (kept as the phone's logcat), LogPriority, IAttributeSet, TypedValue and DisplayMetrics.
namespace Android.Util
{
    public static partial class Log
    {
        public static int Info(string tag, string msg) => Write(LogPriority.Info, tag, msg);
        public static int Error(string tag, string msg) => Write(LogPriority.Error, tag, msg);

        /// <summary>
        /// Returns the length of the formatted "I/tag: msg" line, not the byte count that Android's
        /// Log returns.
        /// </summary>
        static int Write(LogPriority priority, string tag, string msg)
        {
            var line = $"{priority.ToString()[0]}/{tag}: {msg}";
            lock (AndroidStandIn.Phone.Logcat) AndroidStandIn.Phone.Logcat.Add(line);
            return line.Length;
        }
    }

    public enum LogPriority { Info = 4, Error = 6 }

    public partial interface IAttributeSet { }

    public enum ComplexUnitType { Dip = 1 }

    public partial class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 1f;
    }

    public partial class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics? metrics) => unit == ComplexUnitType.Dip ? value * (metrics?.Density ?? 1f) : value;
    }
}

namespace AndroidStandIn
{
    public static partial class Phone
    {
        public static readonly List<string> Logcat = new();
    }
}
