// Stands in for the touch screen: the host's `screen`, `tap`, `type`, `check`, `row` and `menu` over the current dialog or the top activity.
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.DrawerLayout.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Navigation;

namespace AndroidStandIn
{
    public static partial class Phone
    {
        // What the user sees: the current dialog's views, else the top activity's.
        static View? ScreenRoot => CurrentDialog is { } dialog ? dialog.ContentView : TopActivity?.ContentView;

        // The host's `screen`: each visible view as `<id name> <class> "<text>" [checked] [#AARRGGBB background] [disabled]`, list rows numbered from 1.
        public static List<string> DescribeScreen()
        {
            if (CurrentDialog is { } dialog)
            {
                var lines = new List<string> { $"dialog \"{dialog.Title ?? dialog.Label}\"" };
                if (dialog.Alert?.Message is { } message) lines.Add($"  message \"{OneLine(message)}\"");
                if (dialog.ContentView is { } content) lines.AddRange(DescribeScreen(content).Select(l => "  " + l));
                foreach (var (which, button) in dialog.Alert?.Buttons ?? new())
                    lines.Add($"  {(which == AlertParams.Positive ? "positive" : which == AlertParams.Negative ? "negative" : "neutral")} \"{button.Text}\"");
                return lines;
            }
            var top = TopActivity;
            var screen = new List<string> { $"activity {top?.GetType().Name}" };
            if (top?.ContentView is { } root) screen.AddRange(DescribeScreen(root).Select(l => "  " + l));
            return screen;
        }

        public static List<string> DescribeScreen(View root)
        {
            var lines = new List<string>();
            Describe(root, 0, lines);
            return lines;
        }

        static void Describe(View view, int depth, List<string> lines)
        {
            if (view.Visibility != ViewStates.Visible) return;
            if (view is NavigationView nav && view.Parent is DrawerLayout drawer && !drawer.IsDrawerOpen(AndroidX.Core.View.GravityCompat.Start)) return;
            var idName = view.Id == View.NoId ? null : ViewResources.Name(view.Id);
            var text = view.ScreenText;
            if (idName is not null || !string.IsNullOrEmpty(text) || view is CompoundButton)
            {
                var line = $"{new string(' ', depth * 2)}{idName ?? "-"} {view.GetType().Name}";
                if (!string.IsNullOrEmpty(text)) line += $" \"{OneLine(text)}\"";
                else if (view is TextView { Hint: { Length: > 0 } hint }) line += $" (hint \"{OneLine(hint)}\")";
                if (view is CompoundButton { Checked: true }) line += " [checked]";
                if (view.Background is Android.Graphics.Drawables.ColorDrawable background) line += $" [#{background.Color.ToArgb():X8}]";
                if (!view.Enabled) line += " [disabled]";
                lines.Add(line);
                depth++;
            }
            if (view is NavigationView { Menu: { } menu })
                for (int i = 0; i < menu.Size(); i++)
                    lines.Add($"{new string(' ', depth * 2)}{ViewResources.Name(menu.GetItem(i).ItemId)} MenuItem \"{((XmlMenu.Item)menu.GetItem(i)).Title}\"");
            if (view is not ViewGroup group) return;
            for (int i = 0; i < group.ChildCount; i++)
            {
                if (view is ListView or RecyclerView)
                {
                    lines.Add($"{new string(' ', depth * 2)}row {i + 1}");
                    Describe(group.GetChildAt(i)!, depth + 1, lines);
                }
                else Describe(group.GetChildAt(i)!, depth, lines);
            }
        }

        static string OneLine(string text) => text.Replace("\n", "\\n");

        // The first visible view with that id name on screen; "outer/inner" looks inside the view named first (ids repeat across sections).
        public static View FindView(string idName)
        {
            var view = ScreenRoot ?? throw new System.InvalidOperationException("nothing is on screen");
            foreach (var name in idName.Split('/'))
                view = FindVisible(view, ViewResources.Id("id", name)) ?? throw new System.InvalidOperationException($"no visible view {idName} on screen");
            return view;
        }

        static View? FindVisible(View view, int id)
        {
            if (view.Visibility != ViewStates.Visible) return null;
            if (view.Id == id) return view;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    if (FindVisible(group.GetChildAt(i)!, id) is { } found) return found;
            return null;
        }

        // A finger on the view: a click (a toolbar's navigation button for a toolbar); disabled views don't react.
        public static void Tap(string idName) => Tap(FindView(idName));
        static void Tap(View view)
        {
            if (!view.Enabled) throw new System.InvalidOperationException($"{ViewResources.Name(view.Id)} is disabled");
            if (view is Toolbar toolbar) toolbar.PerformNavigationClick();
            else view.PerformClick();
        }

        // Typing replaces a text field's text; a number picker takes a number, a time picker "H:mm".
        public static void Type(string idName, string text)
        {
            var view = FindView(idName);
            if (!view.Enabled) throw new System.InvalidOperationException($"{idName} is disabled");
            switch (view)
            {
                case TextView field: field.Text = text; break;
                case NumberPicker picker: picker.Value = int.Parse(text); break;
                case TimePicker picker:
                    var time = System.TimeSpan.Parse(text);
                    picker.Hour = time.Hours;
                    picker.Minute = time.Minutes;
                    break;
                default: throw new System.InvalidOperationException($"{idName} takes no text");
            }
        }

        // Checking or unchecking is a tap on the button when its state differs.
        public static void Check(string idName, bool on)
        {
            if (FindView(idName) is not CompoundButton button) throw new System.InvalidOperationException($"{idName} is not a check box");
            if (button.Checked != on) Tap(button);
        }

        // A tap on row n (from 1) of a list, or on the view with that id name inside the row.
        public static void Row(string listIdName, int n, string? idName = null)
        {
            if (FindView(listIdName) is not ViewGroup list || list.GetChildAt(n - 1) is not { } row) throw new System.InvalidOperationException($"{listIdName} has no row {n}");
            Tap(idName is null ? row : FindVisible(row, ViewResources.Id("id", idName)) ?? throw new System.InvalidOperationException($"row {n} of {listIdName} has no visible {idName}"));
        }

        // A drawer (navigation view) item of the top activity, chosen by its id name.
        public static void Menu(string idName)
        {
            int id = ViewResources.Id("id", idName);
            var nav = FindNavigation(TopActivity?.ContentView, id) ?? throw new System.InvalidOperationException($"no menu item {idName}");
            nav.Select(nav.Menu!.FindItem(id)!);
        }

        static NavigationView? FindNavigation(View? view, int itemId)
        {
            if (view is NavigationView nav && nav.Menu?.FindItem(itemId) is not null) return nav;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    if (FindNavigation(group.GetChildAt(i), itemId) is { } found) return found;
            return null;
        }
    }
}
