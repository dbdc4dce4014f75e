// Stands in for AndroidX.AppCompat: AppCompatActivity with its support action bar, the AppCompat AlertDialog and Toolbar.
using Android.Content;
using Android.Views;
using AndroidX.Fragment.App;

namespace AndroidX.AppCompat.App
{
    public partial class AppCompatActivity : FragmentActivity
    {
        public ActionBar? SupportActionBar { get; private set; }
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar? toolbar) => SupportActionBar = toolbar is null ? null : new ActionBar(toolbar);
    }

    // The action bar a Toolbar plays: its up button shows the given indicator as the navigation icon.
    public partial class ActionBar : Java.Lang.Object
    {
        readonly AndroidX.AppCompat.Widget.Toolbar _toolbar;
        internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) { _toolbar = toolbar; }
        internal bool DisplayHomeAsUp { get; private set; }
        /// <summary>
        /// Unlike Android, enabling this puts no default up icon on the toolbar; only
        /// SetHomeAsUpIndicator sets one.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUp = showHomeAsUp;
        public void SetHomeAsUpIndicator(int resId) => _toolbar.SetNavigationIcon(resId);
    }

    public partial class AlertDialog : Android.App.Dialog
    {
        protected internal AlertDialog(Context context) : base(context) { }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public partial class Toolbar : ViewGroup
    {
        public Toolbar(Context? context) : base(context) { }
        public string? Title { get; set; }
        internal int TitleTextColor { get; private set; }
        internal int NavigationIcon { get; private set; }
        public event System.EventHandler<NavigationClickEventArgs>? NavigationClick;

        public void SetTitleTextColor(int color) => TitleTextColor = color;
        public void SetNavigationIcon(int resId) => NavigationIcon = resId;
        /// <summary>
        /// Always false here; Android returns true when it actually closed an open overflow menu.
        /// </summary>
        public bool HideOverflowMenu() => false;
        internal void PerformNavigationClick() => NavigationClick?.Invoke(this, new NavigationClickEventArgs(this));
        internal override string? ScreenText => Title;

        public partial class NavigationClickEventArgs : System.EventArgs
        {
            public NavigationClickEventArgs(View view) { View = view; }
            public View View { get; }
        }
    }
}
