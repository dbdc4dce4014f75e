// Stands in for AndroidX widgets: DrawerLayout, RecyclerView (a holder for every item), ViewPager / ViewPager2, GravityCompat and the SplashScreen.
using Android.Content;
using Android.Views;

namespace AndroidX.DrawerLayout.Widget
{
    public partial class DrawerLayout : ViewGroup
    {
        bool _open;
        public DrawerLayout(Context? context) : base(context) { }
        /// <summary>
        /// The gravity is ignored and no drawer child is needed here, so one flag serves every
        /// side; the real DrawerLayout opens only the drawer with that gravity and throws when
        /// there is none.
        /// </summary>
        public void OpenDrawer(int gravity) => _open = true;
        public void CloseDrawer(int gravity) => _open = false;
        public bool IsDrawerOpen(int gravity) => _open;
    }
}

namespace AndroidX.RecyclerView.Widget
{
    // With an adapter and a layout manager it holds a bound ViewHolder for every item; notifications rebind them.
    public partial class RecyclerView : ViewGroup
    {
        readonly List<ViewHolder> _holders = new();
        Adapter? _adapter;
        LayoutManager? _layout;

        public RecyclerView(Context? context) : base(context) { }

        public void SetLayoutManager(LayoutManager? layout) { _layout = layout; Bind(null); }
        public void SetAdapter(Adapter? adapter)
        {
            if (_adapter is not null) _adapter.Owner = null;
            _adapter = adapter;
            if (adapter is not null) adapter.Owner = this;
            RemoveAllViews();
            _holders.Clear();
            Bind(null);
        }

        // Notifications mark rows; the next layout pass on the main looper binds them once, as Android's frame does.
        readonly HashSet<int> _dirty = new();
        bool _dirtyAll, _layoutPosted;
        internal void Bind(int? position)
        {
            if (position is null) _dirtyAll = true; else _dirty.Add(position.Value);
            if (_layoutPosted) return;
            _layoutPosted = true;
            AndroidStandIn.Phone.Post(Layout);
        }

        void Layout()
        {
            _layoutPosted = false;
            var all = _dirtyAll; var dirty = _dirty.ToList();
            _dirtyAll = false; _dirty.Clear();
            if (_adapter is null || _layout is null) return;
            int count = _adapter.ItemCount;
            while (_holders.Count > count) { RemoveView(_holders[^1].ItemView); _holders.RemoveAt(_holders.Count - 1); }
            for (int i = 0; i < count; i++)
            {
                bool created = i >= _holders.Count;
                if (created)
                {
                    // The view type is always 0 here, and a holder is made for every item; the
                    // real RecyclerView passes the adapter's GetItemViewType and creates holders
                    // only for rows on screen, recycling them.
                    _holders.Add(_adapter.OnCreateViewHolder(this, 0));
                    AddView(_holders[i].ItemView);
                }
                if (!created && !all && !dirty.Contains(i)) continue;
                _holders[i].AdapterPosition = i;
                _adapter.OnBindViewHolder(_holders[i], i);
            }
        }

        public abstract partial class Adapter : Java.Lang.Object
        {
            internal RecyclerView? Owner { get; set; }
            public abstract int ItemCount { get; }
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public void NotifyItemChanged(int position) => Owner?.Bind(position);
            public void NotifyDataSetChanged() => Owner?.Bind(null);
        }

        public abstract partial class ViewHolder : Java.Lang.Object
        {
            public ViewHolder(View itemView) { ItemView = itemView; }
            public View ItemView { get; }
            public int AdapterPosition { get; internal set; } = -1;
        }

        public abstract partial class LayoutManager : Java.Lang.Object { }
    }

    public partial class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context? context) { }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public partial class ViewPager : ViewGroup
    {
        public ViewPager(Context? context) : base(context) { }
        public PagerAdapter? Adapter { get; set; }
        public int CurrentItem { get; set; }

        public partial interface IOnPageChangeListener
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }
    }

    public abstract partial class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
    }
}

namespace AndroidX.ViewPager2.Widget
{
    public partial class ViewPager2 : ViewGroup
    {
        public ViewPager2(Context? context) : base(context) { }

        public abstract partial class OnPageChangeCallback : Java.Lang.Object
        {
            public virtual void OnPageScrollStateChanged(int state) { }
            public virtual void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }
            public virtual void OnPageSelected(int position) { }
        }
    }
}

namespace AndroidX.Core.View
{
    public static partial class GravityCompat
    {
        public const int Start = 0x00800003;
    }
}

namespace AndroidX.Core.SplashScreen
{
    public partial class SplashScreen : Java.Lang.Object
    {
        /// <summary>
        /// Nothing is done to the activity here; the real call installs the splash screen on it.
        /// </summary>
        public static SplashScreen InstallSplashScreen(Android.App.Activity activity) => new();
    }
}
