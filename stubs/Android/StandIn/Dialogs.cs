// Stands in for the phone's dialog window: the dialogs on screen, the topmost being the current one, and the host pressing their buttons and items.
using Android.App;
using Android.Content;
using Android.Widget;

namespace AndroidStandIn
{
    // What an alert dialog's builder was given: title, message, list items and buttons (which: -1 positive, -2 negative, -3 neutral).
    public sealed partial class AlertParams
    {
        public const int Positive = -1, Negative = -2, Neutral = -3;
        public AlertParams(Context context) { Context = context; }
        public Context Context { get; }
        public string? Title { get; set; }
        public string? Message { get; set; }
        public bool Cancelable { get; set; } = true;
        public SortedDictionary<int, (string Text, System.EventHandler<DialogClickEventArgs>? Handler)> Buttons { get; } = new();
        public IListAdapter? Adapter { get; set; }
        public System.EventHandler<DialogClickEventArgs>? ItemHandler { get; set; }

        public void SetButton(int which, int textId, System.EventHandler<DialogClickEventArgs>? handler) => Buttons[which] = (Context.GetString(textId), handler);

        // A list dialog shows its adapter's rows in a ListView, which the host's `screen` numbers.
        public T Apply<T>(T dialog) where T : Dialog
        {
            dialog.Alert = this;
            dialog.SetTitle(Title);
            dialog.SetCancelable(Cancelable);
            if (Adapter is not null) dialog.SetContentView(new ListView(Context) { Adapter = Adapter });
            return dialog;
        }
    }

    public static partial class Phone
    {
        static readonly List<Dialog> _dialogs = new();

        // The topmost dialog; those of a destroyed activity went with its window.
        public static Dialog? CurrentDialog { get { lock (_dialogs) return _dialogs.LastOrDefault(d => d.Context is not Activity { IsDestroyed: true }); } }

        internal static void ShowDialog(Dialog dialog)
        {
            lock (_dialogs) _dialogs.Add(dialog);
            Print("dialog", dialog.Title ?? dialog.Alert?.Message ?? dialog.Label ?? dialog.GetType().Name);
        }

        internal static void HideDialog(Dialog dialog) { lock (_dialogs) _dialogs.Remove(dialog); }

        // The host's `dialog positive|negative|neutral`: runs the button's handler, then the dialog goes away.
        public static void PressDialogButton(string button)
        {
            int which = button switch { "positive" => AlertParams.Positive, "negative" => AlertParams.Negative, "neutral" => AlertParams.Neutral, _ => throw new System.ArgumentException($"no such button: {button}") };
            var dialog = CurrentDialog ?? throw new System.InvalidOperationException("no dialog is shown");
            if (dialog.Alert is null || !dialog.Alert.Buttons.TryGetValue(which, out var pressed)) throw new System.InvalidOperationException($"the dialog has no {button} button");
            pressed.Handler?.Invoke(dialog, new DialogClickEventArgs(which));
            dialog.Dismiss();
        }

        // The host's `dialog <n>`: picks item n (counted from 1) of a list dialog.
        public static void PressDialogItem(int n)
        {
            var dialog = CurrentDialog ?? throw new System.InvalidOperationException("no dialog is shown");
            if (dialog.Alert?.Adapter is not { } adapter || n < 1 || n > adapter.Count) throw new System.InvalidOperationException($"the dialog has no item {n}");
            dialog.Alert.ItemHandler?.Invoke(dialog, new DialogClickEventArgs(n - 1));
            dialog.Dismiss();
        }

        // Back while a dialog is shown: a cancelable dialog is cancelled, another stays. False when no dialog is shown.
        public static bool CancelDialog()
        {
            var dialog = CurrentDialog;
            if (dialog is null) return false;
            if (dialog.Cancelable) dialog.Cancel();
            return true;
        }
    }
}
