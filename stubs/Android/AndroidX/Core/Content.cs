// Stands in for AndroidX.Core.Content.ContextCompat: permission check, colours, foreground service start.
using Android.Content;

namespace AndroidX.Core.Content
{
    public partial class ContextCompat : Java.Lang.Object
    {
        /// <summary>
        /// No theme is passed, whereas ContextCompat resolves the colour with the context's theme.
        /// </summary>
        public static int GetColor(Context context, int id) => context.Resources!.GetColor(id, null);
        public static void StartForegroundService(Context context, Intent intent) => context.StartForegroundService(intent);
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => context.CheckSelfPermission(permission);
    }
}
