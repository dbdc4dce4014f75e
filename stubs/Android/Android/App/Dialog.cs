// Stands in for Android.App.Dialog and AlertDialog (+ Builder): a shown dialog becomes the phone's current one, whose buttons the host presses.
using Android.Content;
using Android.Views;

namespace Android.App
{
    public partial class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context) : this(context, 0) { }
        /// <summary>
        /// The theme id is ignored here, whereas Android styles the dialog with that theme.
        /// </summary>
        public Dialog(Context context, int themeResId) { Context = context; Window = new Window(context); }

        public Context Context { get; }
        public Window? Window { get; }
        public bool IsShowing { get; private set; }
        internal string? Title { get; private set; }
        internal string? Label { get; set; }
        internal bool Cancelable { get; private set; } = true;
        internal View? ContentView { get; private set; }
        internal AndroidStandIn.AlertParams? Alert { get; set; }
        public event System.EventHandler? CancelEvent;
        public event System.EventHandler? DismissEvent;

        public void SetTitle(string? title) => Title = title;
        public void SetContentView(View view) => ContentView = view;
        public void SetCancelable(bool flag) => Cancelable = flag;
        public bool RequestWindowFeature(int featureId) => Window!.RequestFeature((WindowFeatures)featureId);

        public void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            AndroidStandIn.Phone.ShowDialog(this);
        }

        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            AndroidStandIn.Phone.HideDialog(this);
            DismissEvent?.Invoke(this, System.EventArgs.Empty);
        }

        public void Cancel()
        {
            // CancelEvent fires at once on every call, even when not showing; Android posts its
            // cancel message, so its listener runs after the dismissal, and skips repeat cancels.
            CancelEvent?.Invoke(this, System.EventArgs.Empty);
            Dismiss();
        }
    }

    public partial class AlertDialog : Dialog
    {
        protected internal AlertDialog(Context context) : base(context) { }

        public partial class Builder : Java.Lang.Object
        {
            readonly AndroidStandIn.AlertParams _p;
            public Builder(Context context) { _p = new(context); }

            public Builder SetMessage(string? message) { _p.Message = message; return this; }
            public Builder SetPositiveButton(int textId, System.EventHandler<DialogClickEventArgs>? handler) { _p.SetButton(AndroidStandIn.AlertParams.Positive, textId, handler); return this; }
            public Builder SetNegativeButton(int textId, System.EventHandler<DialogClickEventArgs>? handler) { _p.SetButton(AndroidStandIn.AlertParams.Negative, textId, handler); return this; }
            public AlertDialog? Create() => _p.Apply(new AlertDialog(_p.Context));
        }
    }
}
