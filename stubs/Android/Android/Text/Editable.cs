// Stands in for Android.Text: the editable text a TextView hands its text watchers.
namespace Android.Text
{
    public partial interface IEditable : Java.Lang.ICharSequence { }

    public partial class SpannableStringBuilder : Java.Lang.Object, IEditable
    {
        /// <summary>
        /// Immutable, unlike Android's editable builder.
        /// </summary>
        readonly string _text;
        public SpannableStringBuilder(string text) { _text = text; }
        public override string ToString() => _text;
    }

    public partial class AfterTextChangedEventArgs : System.EventArgs
    {
        public AfterTextChangedEventArgs(IEditable? editable) { Editable = editable; }
        public IEditable? Editable { get; }
    }
}
