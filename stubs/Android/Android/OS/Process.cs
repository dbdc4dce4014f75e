// Stands in for Android.OS.Process: the app runs under its own uid (apps get 10000 and up).
namespace Android.OS
{
    public static partial class Process
    {
        /// <summary>
        /// Always 10123, whatever the app.
        /// </summary>
        public static int MyUid() => 10123;
    }
}
