// Stands in for Android.Content.PM: permission results, the package manager (version from the app's manifest) and manifest enums.
namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Unspecified = -1, Portrait = 1 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1 }
    [System.Flags] public enum ForegroundService { TypeRemoteMessaging = 0x200, TypeShortService = 0x800 }
    [System.Flags] public enum PackageInfoFlags : long { MetaData = 0x80 }

    public partial class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Only the app's own package is found. Any other name gives null here, where Android
        /// throws PackageManager.NameNotFoundException. The flags are ignored.
        /// </summary>
        public PackageInfo? GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            packageName == AndroidStandIn.Phone.PackageName ? new PackageInfo { PackageName = packageName, VersionName = AndroidStandIn.Phone.VersionName } : null;
    }

    public partial class PackageInfo : Java.Lang.Object
    {
        public string? PackageName { get; set; }
        public string? VersionName { get; set; }
    }
}
