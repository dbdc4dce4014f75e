/*
 * A Button that draws a horizontal bar along its bottom edge, using a different color and
 * thickness while it is selected. The default heights are converted from dp to pixels, and styled
 * attributes can then override the colors and heights. The public setters change a value and
 * invalidate the button so it redraws.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Firebrigade.Core.Helpers;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android.ViewPagerExtensions;

[SupportedOSPlatform("android28.0")]
public class ViewPagerTabButton : Button
{
    /// <summary>
    /// Colors are stored as unsigned ARGB and cast to int wherever Android expects a color int.
    /// </summary>
    private uint mLineColor = 0xFF6F8FC7;
    private uint mLineColorSelected = 0xFF6F8FC7;
    /// <summary>
    /// These start as dp values and are turned into pixels by the constructor.
    /// </summary>
    private int mLineHeight = 2;
    private int mLineHeightSelected = 6;
    private Paint mLinePaint = new Paint();

    public ViewPagerTabButton(Context context) : this(context, null)
    {
    }

    public ViewPagerTabButton(Context context, IAttributeSet? attrs) : this(context, attrs, 0)
    {
    }

    public ViewPagerTabButton(Context context, IAttributeSet? attrs, int defStyle) : base(context, attrs, defStyle)
    {
        var resources = Guard.GetRequiredValueOfType(context.Resources);

        // The converted pixel values are used as defaults when the styled attributes are read
        // below; for example, 6 dp at density 2 becomes 12 px.
        mLineHeight = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, mLineHeight, resources.DisplayMetrics);
        mLineHeightSelected = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, mLineHeightSelected, resources.DisplayMetrics);

        var typedArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.LineTabButtonAttrs, defStyle, 0);
        mLineColor = (uint)typedArray.GetColor(Resource.Styleable.LineTabButtonAttrs_lineTabButton_lineColor, (int)mLineColor).ToArgb();
        mLineColorSelected = (uint)typedArray.GetColor(Resource.Styleable.LineTabButtonAttrs_lineTabButton_lineColorSelected, (int)mLineColorSelected).ToArgb();
        mLineHeight = typedArray.GetDimensionPixelSize(Resource.Styleable.LineTabButtonAttrs_lineTabButton_lineHeight, mLineHeight);
        mLineHeightSelected = typedArray.GetDimensionPixelSize(Resource.Styleable.LineTabButtonAttrs_lineTabButton_lineHeightSelected, mLineHeightSelected);
        typedArray.Recycle();
    }

    /// <summary>
    /// The Synchronized attribute holds a lock on this instance for the whole draw.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    protected override void OnDraw(Canvas canvas)
    {
        base.OnDraw(canvas);

        var paint = mLinePaint;
        var height = Selected ? mLineHeightSelected : mLineHeight;
        paint.Color = new Color((int)(Selected ? mLineColorSelected : mLineColor));
        // The bar fills the full width from MeasuredHeight minus the bar height down to the bottom
        // edge.
        canvas.DrawRect(0, MeasuredHeight - height, MeasuredWidth, MeasuredHeight, paint);
    }

    public void SetLineColorSelected(int color)
    {
        mLineColorSelected = (uint)color;
        Invalidate();
    }

    public int GetLineColorSelected()
    {
        return (int)mLineColorSelected;
    }

    public void SetLineColor(int color)
    {
        mLineColor = (uint)color;
        Invalidate();
    }

    public int GetLineColor()
    {
        return (int)mLineColor;
    }

    /// <summary>
    /// Unlike the constructor defaults, the height given here is used as raw pixels, with no dp
    /// conversion.
    /// </summary>
    public void SetLineHeight(int height)
    {
        mLineHeight = height;
        Invalidate();
    }

    public int GetLineHeight()
    {
        return mLineHeight;
    }

    public void SetLineHeightSelected(int height)
    {
        mLineHeightSelected = height;
        Invalidate();
    }

    public int GetLineHeightSelected()
    {
        return mLineHeightSelected;
    }
}
