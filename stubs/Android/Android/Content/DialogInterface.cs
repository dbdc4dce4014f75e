// Stands in for Android.Content's dialog interface and the event args of dialog button and item clicks.
namespace Android.Content
{
    public partial interface IDialogInterface { }

    public partial class DialogClickEventArgs : System.EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}
