// Stands in for Android.Views.LayoutInflater: builds views from the app's layout XML, copied next to the app under Resources/layout.
using System.Xml.Linq;
using Android.Content;

namespace Android.Views
{
    public partial class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Dictionary<string, System.Type> _types = new();
        readonly Context? _context;

        public LayoutInflater() { }
        public LayoutInflater(Context? context) { _context = context; }
        public Context Context => _context ?? Android.App.Application.Context;
        public static LayoutInflater? From(Context? context) => new(context);
        public static LayoutInflater? FromContext(Context? context) => new(context);

        public View? Inflate(int resource, ViewGroup? root) => Inflate(resource, root, root is not null);
        public View? Inflate(int resource, ViewGroup? root, bool attachToRoot)
        {
            var xml = AndroidStandIn.ViewResources.LoadXml("layout", resource);
            if (xml.Name.LocalName == "merge")
            {
                if (root is null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(root, xml);
                return root;
            }
            var view = Create(xml);
            if (root is null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        View Create(XElement e)
        {
            var type = ViewType(e.Name.LocalName);
            var view = (View)(type.GetConstructor([typeof(Context)])?.Invoke([Context])
                ?? type.GetConstructor([typeof(Context), typeof(Android.Util.IAttributeSet)])!.Invoke([Context, null]));
            string? A(string name) => e.Attribute(AndroidNs + name)?.Value;
            Apply(view, A("id"), A("visibility"));
            // Only the width and height are read, into plain ViewGroup.LayoutParams, so margins,
            // gravity and weight are not applied, and no parameters are generated from the root as
            // the real inflater does.
            view.LayoutParameters = new ViewGroup.LayoutParams(Size(A("layout_width")), Size(A("layout_height")));
            if (view is Android.Widget.TextView text)
            {
                if (A("text") is { } t) text.Text = Text(t);
                if (A("hint") is { } h) text.Hint = Text(h);
            }
            if (view is Android.Widget.CompoundButton button && A("checked") == "true") button.Checked = true;
            if (view is Android.Widget.ImageView image && A("src") is { } src) image.SetImageResource(ResourceId(src));
            if (view is ViewStub stub)
            {
                stub.LayoutResource = ResourceId(A("layout")!);
                if (A("inflatedId") is { } inflatedId) stub.InflatedId = ResourceId(inflatedId);
            }
            if (view is Google.Android.Material.Navigation.NavigationView nav && e.Attributes().FirstOrDefault(a => a.Name.LocalName == "menu") is { } menu)
                nav.InflateMenu(ResourceId(menu.Value));
            if (view is ViewGroup group) AddChildren(group, e);
            else if (e.HasElements) throw new InflateException($"Binary XML file: {e.Name.LocalName} cannot have children");
            return view;
        }

        void AddChildren(ViewGroup parent, XElement e)
        {
            foreach (var child in e.Elements())
            {
                if (child.Name.LocalName != "include") { parent.AddView(Create(child)); continue; }
                var layout = AndroidStandIn.ViewResources.LoadXml("layout", ResourceId(child.Attribute("layout")!.Value));
                if (layout.Name.LocalName == "merge") { AddChildren(parent, layout); continue; }
                var view = Create(layout);
                // Only the include tag's id and visibility are applied, so its layout_width and
                // layout_height, which override the included root's values on Android, are
                // ignored.
                Apply(view, child.Attribute(AndroidNs + "id")?.Value, child.Attribute(AndroidNs + "visibility")?.Value);
                parent.AddView(view);
            }
        }

        static void Apply(View view, string? id, string? visibility)
        {
            if (id is not null) view.Id = ResourceId(id);
            if (visibility is not null) view.Visibility = visibility switch { "invisible" => ViewStates.Invisible, "gone" => ViewStates.Gone, _ => ViewStates.Visible };
        }

        string Text(string value) => value.StartsWith("@string/") ? Context.Resources!.GetString(ResourceId(value)) : value;

        /// <summary>
        /// Dimensions keep only their leading digits, so 48dp and 48px both become 48, with no
        /// density scaling; a value that starts with no digit gives 0.
        /// </summary>
        static int Size(string? value) => value switch
        {
            "match_parent" or "fill_parent" => ViewGroup.LayoutParams.MatchParent,
            "wrap_content" or null => ViewGroup.LayoutParams.WrapContent,
            _ => int.TryParse(new string(value.TakeWhile(char.IsDigit).ToArray()), out var n) ? n : 0,
        };

        // "@+id/x", "@layout/x", "@menu/x" ... → the app's Resource constant.
        static int ResourceId(string reference)
        {
            var parts = reference.TrimStart('@', '+').Split('/', 2);
            return AndroidStandIn.ViewResources.Id(parts[0], parts[1]);
        }

        // Plain tag names are Android.Widget / Android.Views classes; dotted ones name the class in full (androidx.*, com.google.android.material.*, the app's own).
        static System.Type ViewType(string tag)
        {
            lock (_types)
            {
                if (_types.TryGetValue(tag, out var known)) return known;
                // Plain tags are looked up only in Android.Widget and Android.Views, and names
                // match regardless of case, whereas the real inflater is case-sensitive and also
                // tries android.webkit and android.app.
                string[] names = tag.Contains('.') ? [tag, tag.StartsWith("com.") ? tag[4..] : tag] : ["Android.Widget." + tag, "Android.Views." + tag];
                var type = System.AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => a == typeof(View).Assembly || a.GetReferencedAssemblies().Any(r => r.Name == typeof(View).Assembly.GetName().Name))
                    .SelectMany(a => a.GetTypes())
                    .FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && names.Any(n => string.Equals(t.FullName, n, System.StringComparison.OrdinalIgnoreCase)))
                    ?? throw new InflateException($"Binary XML file: Error inflating class {tag}");
                return _types[tag] = type;
            }
        }
    }

    public partial class InflateException : Java.Lang.Exception
    {
        public InflateException(string? message) : base(message) { }
    }
}

namespace AndroidStandIn
{
    // The app's resources by name (through the stand-in Resources) and the XML files behind its layouts and menus.
    public static partial class ViewResources
    {
        static Android.Content.Res.Resources Resources => Android.App.Application.Context.Resources!;

        public static int Id(string kind, string name)
        {
            var id = Resources.GetIdentifier(name, kind, null);
            return id != 0 ? id : throw new Java.Lang.Exception($"Resource @{kind}/{name} not found");
        }

        public static string Name(int id) => Resources.GetResourceEntryName(id);

        public static System.Xml.Linq.XElement LoadXml(string kind, int id)
            => System.Xml.Linq.XElement.Load(System.IO.Path.Combine(Phone.AppDir, "Resources", kind, Name(id) + ".xml"));
    }
}
