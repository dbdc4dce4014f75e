// Stands in for Android.Widget text, button and image views: TextView, EditText, Button, CompoundButton, CheckBox, RadioButton, ImageView, ImageButton.
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class TextView : View
    {
        string _text = "";
        public TextView(Context? context) : base(context) { }

        // Setting the text tells the text watchers, as Android's setText does.
        public string? Text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                // Only AfterTextChanged is raised here; Android's setText also raises
                // BeforeTextChanged and TextChanged first.
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new SpannableStringBuilder(_text)));
            }
        }
        public string? Hint { get; set; }
        public event System.EventHandler<AfterTextChangedEventArgs>? AfterTextChanged;

        internal override string? ScreenText => _text;
    }

    public partial class EditText : TextView
    {
        public EditText(Context? context) : base(context) { }
    }

    public partial class Button : TextView
    {
        public Button(Context? context) : base(context) { }
        /// <summary>
        /// The attribute set and style are ignored here.
        /// </summary>
        public Button(Context? context, IAttributeSet? attrs) : base(context) { }
        public Button(Context? context, IAttributeSet? attrs, int defStyleAttr) : base(context) { }
    }

    // Checked raises CheckedChange only when the state changes; a click toggles it first, as CompoundButton.performClick does.
    public partial class CompoundButton : Button
    {
        bool _checked;
        public CompoundButton(Context? context) : base(context) { }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                (ParentGroup as RadioGroup)?.OnChildChecked(this);
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }
        public event System.EventHandler<CheckedChangeEventArgs>? CheckedChange;

        public virtual void Toggle() => Checked = !Checked;
        public override bool PerformClick() { Toggle(); return base.PerformClick(); }

        public partial class CheckedChangeEventArgs : System.EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public partial class CheckBox : CompoundButton
    {
        public CheckBox(Context? context) : base(context) { }
    }

    public partial class RadioButton : CompoundButton
    {
        public RadioButton(Context? context) : base(context) { }
        public override void Toggle() { if (!Checked) Checked = true; }
    }

    public partial class ImageView : View
    {
        public ImageView(Context? context) : base(context) { }
        internal int ImageResource { get; private set; }
        internal Color? ColorFilter { get; private set; }
        /// <summary>
        /// Only the id is kept; no drawable is loaded, unlike Android.
        /// </summary>
        public void SetImageResource(int resId) => ImageResource = resId;
        internal override string? ScreenText => ImageResource == 0 ? null : AndroidStandIn.ViewResources.Name(ImageResource);
        public void SetColorFilter(Color color) => ColorFilter = color;
    }

    public partial class ImageButton : ImageView
    {
        public ImageButton(Context? context) : base(context) { }
    }
}
