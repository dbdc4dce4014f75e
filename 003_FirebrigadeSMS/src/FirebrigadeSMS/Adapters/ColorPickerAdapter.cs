/*
 * Shows a colour choice in a spinner as a swatch next to its name. The colorNames and colors
 * arrays are parallel: the entry at one position in each describes the same choice. colorNames is
 * also handed to the base ArrayAdapter, which uses it to know how many rows there are.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Java.Lang;
using static Firebrigade.Core.Helpers.Guard;
namespace FirebrigadeSMS.Adapters;
/// <summary>
/// Adapter of samples for colors in Settings
/// </summary>
/// <see cref="FirebrigadeSMS.App.Android.Controllers.SettingsSectionControllerGeneral" />
[SupportedOSPlatform("android28.0")]
public class ColorPickerAdapter : ArrayAdapter<string>
{
    /// <summary>
    /// Kept so GetView can get a LayoutInflater when it has no recycled row to reuse.
    /// </summary>
    private readonly Context _context;
    private readonly string[] _colorNames;
    private readonly int[] _colors;

    public ColorPickerAdapter(Context context, string[] colorNames, int[] colors)
        : base(context, Resource.Layout.type_spinner_dropdown_item, colorNames)
    {
        _context = context;
        _colorNames = colorNames;
        _colors = colors;
    }

    public override View? GetView(int position, View? convertView, Android.Views.ViewGroup parent)
    {
        // A recycled row already has both child views, so it is only inflated when convertView is
        // null.
        View? view = convertView;
        if (view == null)
        {
            var inflater = LayoutInflater.From(_context).GetRequiredValueOfType<LayoutInflater>("inflater");
            view = inflater.Inflate(Resource.Layout.type_spinner_dropdown_item, parent, false);
        }

        var uiView = view.GetRequiredValueOfType<View>("view");

        var colorView = uiView.FindViewById<View>(Resource.Id.v_incident_category_color);
        var textView = uiView.FindViewById<TextView>(Resource.Id.tv_incident_category_color_name);

        // The same position indexes both arrays. For position 2, the swatch gets _colors[2] and
        // the label gets _colorNames[2]. If colors is shorter than colorNames, this index goes
        // past the end of colors.
        if (colorView != null)
            colorView.SetBackgroundColor(new(_colors[position]));
        if (textView != null)
            textView.Text = _colorNames[position];

        return uiView;
    }
}
