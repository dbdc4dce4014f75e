// Stands in for Android.Views Window (flags, features), keys and menus: the window's state is kept, the menu items the app reads by id.
using Android.Content;

namespace Android.Views
{
    public partial class Window : Java.Lang.Object
    {
        /// <summary>
        /// Both arguments are ignored here, whereas Mono.Android's constructor wraps the given Java
        /// reference.
        /// </summary>
        public Window(Context context) { Context = context; }
        public Context Context { get; }
        internal WindowManagerFlags Flags { get; private set; }
        internal List<WindowFeatures> Features { get; } = new();

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
        /// <summary>
        /// This only records the feature and returns true. Android's Window throws
        /// AndroidRuntimeException once the content has been set.
        /// </summary>
        public bool RequestFeature(WindowFeatures featureId) { Features.Add(featureId); return true; }
    }

    [System.Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x400,
        LayoutNoLimits = 0x200,
        ShowWhenLocked = 0x80000,
        TurnScreenOn = 0x200000,
        DismissKeyguard = 0x400000,
        TranslucentStatus = 0x4000000,
        TranslucentNavigation = 0x8000000,
    }

    public enum WindowFeatures { NoTitle = 1 }

    public enum Keycode { Back = 4 }

    public partial class KeyEvent : Java.Lang.Object
    {
        public int RepeatCount { get; }
    }

    public partial interface IMenuItem
    {
        int ItemId { get; }
    }

    public partial interface IMenu
    {
        IMenuItem? FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
    }
}

namespace AndroidStandIn
{
    // A menu read from the app's menu XML: its items keep their id and title.
    public partial class XmlMenu : Java.Lang.Object, Android.Views.IMenu
    {
        readonly List<Item> _items = new();

        public XmlMenu(Android.Content.Context context, int menuRes)
        {
            var ns = (System.Xml.Linq.XNamespace)"http://schemas.android.com/apk/res/android";
            // Descendants gathers the items of submenus into this one list, so Size and GetItem
            // count them too. Android's Menu.size() counts only the top-level items.
            foreach (var item in ViewResources.LoadXml("menu", menuRes).Descendants().Where(e => e.Name.LocalName == "item"))
            {
                var title = item.Attribute(ns + "title")?.Value ?? "";
                if (title.StartsWith("@string/")) title = context.Resources!.GetString(ViewResources.Id("string", title[8..]));
                _items.Add(new Item(ViewResources.Id("id", item.Attribute(ns + "id")!.Value.Split('/')[1]), title));
            }
        }

        public Android.Views.IMenuItem? FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);
        public Android.Views.IMenuItem GetItem(int index) => _items[index];
        public int Size() => _items.Count;

        public partial class Item : Java.Lang.Object, Android.Views.IMenuItem
        {
            public Item(int itemId, string title) { ItemId = itemId; Title = title; }
            public int ItemId { get; }
            public string Title { get; }
        }
    }
}
