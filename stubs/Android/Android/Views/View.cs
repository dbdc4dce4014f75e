// Stands in for Android.Views View, ViewGroup and ViewStub: the view tree, each view keeping its state and raising its events.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public partial interface IViewParent { }

    public partial class View : Java.Lang.Object
    {
        public const int NoId = -1;
        static readonly Android.OS.Handler _ui = new(Android.OS.Looper.MainLooper!);

        public View(Context? context) { Context = context; }
        protected View(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context? Context { get; }
        public int Id { get; set; } = NoId;
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Selected { get; set; }
        public Java.Lang.Object? Tag { get; set; }
        internal ViewGroup? ParentGroup { get; set; }
        public IViewParent? Parent => ParentGroup;
        public ViewGroup.LayoutParams? LayoutParameters { get; set; }
        public Drawable? Background { get; set; }
        public Android.Content.Res.ColorStateList? BackgroundTintList { get; set; }
        internal int BackgroundResource { get; private set; }
        /// <summary>
        /// Both sizes stay 0 here, since no measure pass runs; on Android they hold the sizes from
        /// the last measure.
        /// </summary>
        public int MeasuredHeight { get; }
        public int MeasuredWidth { get; }

        public event System.EventHandler? Click;
        public virtual bool PerformClick()
        {
            if (Click is null) return false;
            Click(this, System.EventArgs.Empty);
            return true;
        }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        /// <summary>
        /// The resource id is only recorded and the background cleared, unlike Android, which loads
        /// the drawable as the new background.
        /// </summary>
        public void SetBackgroundResource(int resid) { BackgroundResource = resid; Background = null; }

        public bool Post(System.Action action) => _ui.Post(action);
        /// <summary>
        /// This and the next two do nothing here; on Android they schedule a redraw or a new layout
        /// pass.
        /// </summary>
        public void PostInvalidate() { }
        public void Invalidate() { }
        public void RequestLayout() { }
        protected virtual void OnDraw(Canvas canvas) { }

        public T? FindViewById<T>(int id) where T : View => (T?)FindViewById(id);
        public View? FindViewById(int id) => id == NoId ? null : FindViewTraversal(id);
        internal virtual View? FindViewTraversal(int id) => id == Id ? this : null;

        // What the host's `screen` shows as this view's text.
        internal virtual string? ScreenText => null;
    }

    public partial class ViewGroup : View, IViewParent
    {
        readonly List<View> _children = new();

        public ViewGroup(Context? context) : base(context) { }
        protected ViewGroup(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => _children.Count;
        public View? GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
        public int IndexOfChild(View? child) => child is null ? -1 : _children.IndexOf(child);

        /// <summary>
        /// A child with no layout params keeps none here, where Android gives it the group's
        /// default params.
        /// </summary>
        public void AddView(View? child) => AddView(child, -1);
        public void AddView(View? child, LayoutParams? @params) { child!.LayoutParameters = @params; AddView(child, -1); }
        public void AddView(View? child, int index)
        {
            // Throws a plain Java.Lang.Exception here, where Android throws IllegalStateException
            // with this message.
            if (child!.ParentGroup is not null) throw new Java.Lang.Exception("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.ParentGroup = this;
            if (index < 0) _children.Add(child); else _children.Insert(index, child);
        }
        public void RemoveView(View? view) { if (view is not null && _children.Remove(view)) view.ParentGroup = null; }
        public void RemoveViewAt(int index) { _children[index].ParentGroup = null; _children.RemoveAt(index); }
        public void RemoveAllViews() { foreach (var child in _children) child.ParentGroup = null; _children.Clear(); }

        internal override View? FindViewTraversal(int id)
        {
            if (id == Id) return this;
            foreach (var child in _children)
                if (child.FindViewTraversal(id) is { } found) return found;
            return null;
        }

        public partial class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public partial class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    // Inflate() puts its layout where the stub stood, in the stub's parent, under InflatedId if one was given.
    public partial class ViewStub : View
    {
        public ViewStub(Context? context) : base(context) { Visibility = ViewStates.Gone; }
        public int LayoutResource { get; set; }
        public int InflatedId { get; set; } = NoId;

        public View Inflate()
        {
            var parent = ParentGroup ?? throw new Java.Lang.Exception("ViewStub must have a non-null ViewGroup viewParent");
            if (LayoutResource == 0) throw new Java.Lang.Exception("ViewStub must have a valid layoutResource");
            var view = LayoutInflater.From(Context)!.Inflate(LayoutResource, parent, false)!;
            if (InflatedId != NoId) view.Id = InflatedId;
            int index = parent.IndexOfChild(this);
            parent.RemoveViewAt(index);
            if (LayoutParameters is not null) view.LayoutParameters = LayoutParameters;
            parent.AddView(view, index);
            return view;
        }
    }
}
