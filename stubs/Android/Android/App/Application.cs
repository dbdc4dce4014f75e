// Stands in for Android.App.Application: the app's process-wide context.
namespace Android.App
{
    public partial class Application : Android.Content.ContextWrapper
    {
        public Application() { }
        public Application(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
        static Android.Content.Context? _context;
        // The running app's Application (set when the phone creates it), or a bare one for code that runs outside an app.
        public static Android.Content.Context Context { get => _context ??= new Application(); set => _context = value; }
        public virtual void OnCreate() { }
    }
}
