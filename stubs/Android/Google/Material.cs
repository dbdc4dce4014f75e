// Stands in for Google.Android.Material: NavigationView (its menu items by id), TextInputLayout (error) and MaterialAlertDialogBuilder.
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Google.Android.Material.Navigation
{
    public partial class NavigationView : FrameLayout
    {
        IOnNavigationItemSelectedListener? _listener;
        public NavigationView(Context? context) : base(context) { }

        /// <summary>
        /// This is null until InflateMenu is called, whereas Material's NavigationView always has a
        /// menu, empty at first.
        /// </summary>
        public IMenu? Menu { get; private set; }
        /// <summary>
        /// Each call replaces the whole menu, whereas Material's inflateMenu adds the new items to
        /// the menu already there.
        /// </summary>
        public void InflateMenu(int resId) => Menu = new XmlMenu(Context!, resId);
        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener? listener) => _listener = listener;
        internal bool Select(IMenuItem item) => _listener?.OnNavigationItemSelected(item) ?? false;

        public partial interface IOnNavigationItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem menuItem);
        }
    }
}

namespace Google.Android.Material.TextField
{
    public partial class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context? context) : base(context) { }
        public string? Error { get; set; }
        internal override string? ScreenText => string.IsNullOrEmpty(Error) ? null : Error;
    }
}

namespace Google.Android.Material.Dialog
{
    public partial class MaterialAlertDialogBuilder : Java.Lang.Object
    {
        readonly AlertParams _p;
        public MaterialAlertDialogBuilder(Context context) { _p = new(context); }

        public MaterialAlertDialogBuilder SetTitle(int titleId) { _p.Title = _p.Context.GetString(titleId); return this; }
        public MaterialAlertDialogBuilder SetMessage(int messageId) { _p.Message = _p.Context.GetString(messageId); return this; }
        public MaterialAlertDialogBuilder SetCancelable(bool cancelable) { _p.Cancelable = cancelable; return this; }
        public MaterialAlertDialogBuilder SetPositiveButton(int textId, System.EventHandler<DialogClickEventArgs>? handler) { _p.SetButton(AlertParams.Positive, textId, handler); return this; }
        public MaterialAlertDialogBuilder SetNegativeButton(int textId, System.EventHandler<DialogClickEventArgs>? handler) { _p.SetButton(AlertParams.Negative, textId, handler); return this; }
        public MaterialAlertDialogBuilder SetAdapter(IListAdapter? adapter, System.EventHandler<DialogClickEventArgs>? handler) { _p.Adapter = adapter; _p.ItemHandler = handler; return this; }

        public AndroidX.AppCompat.App.AlertDialog Show()
        {
            var dialog = _p.Apply(new AndroidX.AppCompat.App.AlertDialog(_p.Context));
            dialog.Show();
            return dialog;
        }
    }
}
