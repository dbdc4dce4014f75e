// Stands in for Android.Widget lists: ListView builds a row for every item through its adapter, and rebuilds them, reusing the old rows, when notified.
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public partial interface IListAdapter
    {
        int Count { get; }
        Java.Lang.Object? GetItem(int position);
        long GetItemId(int position);
        View? GetView(int position, View? convertView, ViewGroup? parent);
    }

    public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event System.Action? DataSetChanged;
        public abstract int Count { get; }
        public abstract Java.Lang.Object? GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View? GetView(int position, View? convertView, ViewGroup? parent);
        public void NotifyDataSetChanged() => DataSetChanged?.Invoke();
    }

    // Shows each item's text in the layout's TextView unless GetView is overridden.
    public partial class ArrayAdapter<T> : BaseAdapter
    {
        readonly Context _context;
        readonly int _resource;
        readonly IList<T> _objects;

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects)
        {
            _context = context;
            _resource = textViewResourceId;
            _objects = objects;
        }

        public override int Count => _objects.Count;
        public override Java.Lang.Object? GetItem(int position) => _objects[position] as Java.Lang.Object ?? (Java.Lang.Object?)_objects[position]?.ToString();
        public override long GetItemId(int position) => position;
        public override View? GetView(int position, View? convertView, ViewGroup? parent)
        {
            var view = convertView ?? LayoutInflater.From(_context)!.Inflate(_resource, parent, false)!;
            if (view is TextView text) text.Text = _objects[position]?.ToString();
            return view;
        }
    }

    public partial class ListView : ViewGroup
    {
        IListAdapter? _adapter;
        public ListView(Context? context) : base(context) { }

        // A new adapter starts from fresh rows; a notification rebuilds them, handing the old rows back as convertViews.
        public IListAdapter? Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter is BaseAdapter old) old.DataSetChanged -= Refresh;
                _adapter = value;
                if (value is BaseAdapter adapter) adapter.DataSetChanged += Refresh;
                RemoveAllViews();
                Refresh();
            }
        }

        void Refresh()
        {
            var rows = Enumerable.Range(0, ChildCount).Select(GetChildAt).ToList();
            RemoveAllViews();
            for (int i = 0; i < (_adapter?.Count ?? 0); i++)
                AddView(_adapter!.GetView(i, i < rows.Count ? rows[i] : null, this));
        }
    }
}
