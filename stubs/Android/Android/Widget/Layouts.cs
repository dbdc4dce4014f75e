// Stands in for Android.Widget layouts and pickers: LinearLayout, RadioGroup, FrameLayout, NumberPicker, TimePicker.
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context? context) : base(context) { }
        /// <summary>
        /// The attribute set and style are ignored here, whereas Android reads the layout's
        /// attributes from them.
        /// </summary>
        public LinearLayout(Context? context, IAttributeSet? attrs) : base(context) { }
        public LinearLayout(Context? context, IAttributeSet? attrs, int defStyleAttr) : base(context) { }
        protected LinearLayout(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public float Weight { get; set; }
        }
    }

    // Checking one of its radio buttons unchecks the others, as RadioGroup does.
    public partial class RadioGroup : LinearLayout
    {
        public RadioGroup(Context? context) : base(context) { }

        internal void OnChildChecked(CompoundButton button)
        {
            if (!button.Checked) return;
            for (int i = 0; i < ChildCount; i++)
                if (GetChildAt(i) is RadioButton other && other != button) other.Checked = false;
        }
    }

    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context? context) : base(context) { }
    }

    public partial class NumberPicker : LinearLayout
    {
        int _value;
        public NumberPicker(Context? context) : base(context) { }
        /// <summary>
        /// Changing MinValue or MaxValue leaves Value as it was here, whereas Android pulls the
        /// value into the new range.
        /// </summary>
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int Value { get => _value; set => _value = System.Math.Clamp(value, MinValue, System.Math.Max(MinValue, MaxValue)); }
        internal override string? ScreenText => Value.ToString();
    }

    public partial class TimePicker : FrameLayout
    {
        public TimePicker(Context? context) : base(context) { }
        public int Hour { get; set; }
        public int Minute { get; set; }
        internal bool Is24HourView { get; private set; }
        public void SetIs24HourView(Java.Lang.Boolean? is24HourView) => Is24HourView = is24HourView?.BooleanValue ?? false;
        internal override string? ScreenText => $"{Hour:00}:{Minute:00}";
    }
}
