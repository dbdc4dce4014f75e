// Stands in for Android.OS.Build: the phone's API level (34 unless the host says otherwise).
namespace Android.OS
{
    public static partial class Build
    {
        public static partial class VERSION
        {
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.UpsideDownCake;
        }
    }

    public enum BuildVersionCodes { O = 26, S = 31, UpsideDownCake = 34 }
}
