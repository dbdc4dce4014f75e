// Stands in for Android.Gms.Common: Play services availability (this phone has them).
namespace Android.Gms.Common
{
    public partial class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    public partial class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new();
        /// <summary>
        /// Always Success here; on a real phone, Play services can be reported as missing or
        /// outdated.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Android.Content.Context context) => ConnectionResult.Success;
        public string? GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : $"UNKNOWN_ERROR_CODE({errorCode})";
    }
}
