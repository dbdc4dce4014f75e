// Stands in for Android.App.Activity's view members: the content view, its window and inflater, and running work on the UI thread.
using Android.Views;

namespace Android.App
{
    public partial class Activity
    {
        Window? _window;
        LayoutInflater? _inflater;

        // The root of the activity's layout, which the host's `screen` shows.
        public View? ContentView { get; private set; }
        public Window? Window => _window ??= new Window(this);
        public LayoutInflater LayoutInflater => _inflater ??= new LayoutInflater(this);

        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null, false));
        public void SetContentView(View? view)
        {
            if (view is not null) view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            ContentView = view;
        }

        public T? FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);
        public View? FindViewById(int id) => ContentView?.FindViewById(id);

        // Inline on the main thread, otherwise posted to its looper.
        public void RunOnUiThread(System.Action action)
        {
            if (Android.OS.Looper.IsMainThread) action();
            else new Android.OS.Handler(Android.OS.Looper.MainLooper!).Post(action);
        }
    }
}
