/*
 * Lays out one view per pager page side by side, with equal widths, and puts a thin divider
 * between neighbouring tabs. It receives page-selection callbacks from a ViewPager. The tab views
 * come from an ITabsAdapter, but the number of tabs comes from the pager's own adapter. Tabs are
 * built only when SetAdapter is called after SetViewPager has already supplied a pager. The
 * three-argument constructor reads the divider color, margins and drawable from styled attributes;
 * the other constructors keep the defaults.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android.ViewPagerExtensions;

[SupportedOSPlatform("android28.0")]
public class FixedTabsView : LinearLayout, AndroidX.ViewPager.Widget.ViewPager.IOnPageChangeListener
{
    /// <summary>
    /// Holds the tab views only, without the separators, so an index here matches the page index.
    /// </summary>
    private List<View> mTabs = new List<View>();
    private Context mContext;
    private AndroidX.ViewPager.Widget.ViewPager? mPager;
    /// <summary>
    /// This default is parsed with Color.ParseColor when no divider drawable is set.
    /// </summary>
    private string mDividerColor = "#FF636363";
    private int mDividerMarginTop = 12;
    private int mDividerMarginBottom = 21;
    private FirebrigadeSMS.App.Android.Interfaces.ITabsAdapter? mAdapter;
    private Drawable? mDividerDrawable;

    protected FixedTabsView(nint javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    public FixedTabsView(Context context) : base(context, null)
    {
        mContext = context;
    }

    public FixedTabsView(Context context, IAttributeSet? attrs) : base(context, attrs, 0)
    {
        mContext = context;
    }

    public FixedTabsView(Context context, IAttributeSet? attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
    {
        mContext = context;
        var typedArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.FixedTabsView, defStyleAttr, 0);

        mDividerColor = typedArray.GetColor(Resource.Styleable.FixedTabsView_dividerColor, 0).ToString();
        mDividerMarginTop = typedArray.GetDimensionPixelSize(Resource.Styleable.FixedTabsView_dividerMarginTop, mDividerMarginTop);
        mDividerMarginBottom = typedArray.GetDimensionPixelSize(Resource.Styleable.FixedTabsView_dividerMarginBottom, mDividerMarginBottom);
        mDividerDrawable = Guard.GetRequiredValueOfType(typedArray.GetDrawable(Resource.Styleable.FixedTabsView_dividerDrawable));
        typedArray.Recycle();
    }

    /// <summary>
    /// If no pager has been set yet, the adapter is only stored and no tabs are built.
    /// </summary>
    public void SetAdapter(FirebrigadeSMS.App.Android.Interfaces.ITabsAdapter adapter)
    {
        mAdapter = adapter;
        if (mPager != null && mAdapter != null)
        {
            InitTabs();
        }
    }

    public void SetViewPager(AndroidX.ViewPager.Widget.ViewPager? pager)
    {
        mPager = pager;
    }

    private void InitTabs()
    {
        // Removing existing children first lets a repeated call rebuild the tabs instead of
        // appending to them.
        this.RemoveAllViews();
        mTabs.Clear();

        if (mAdapter == null)
        {
            return;
        }

        var pagerAdapter = Guard.GetRequiredValueOfType(mPager.Adapter);
        var count = pagerAdapter.Count;
        for (int i = 0; i < count; i++)
        {
            var view = mAdapter.GetView(i);
            // A width of 0 with a weight of 1 gives every tab the same share of the row.
            var linearParams = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 1.0f);
            view.LayoutParameters = linearParams;
            AddView(view);
            mTabs.Add(view);
            // With n pages this adds n-1 separators, none after the last tab.
            if (i != count - 1)
            {
                AddView(GetSeparator());
            }
        }
        SelectTab(mPager.CurrentItem);
    }

    public void OnPageScrollStateChanged(int state)
    {
    }

    public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
    {
    }

    public void OnPageSelected(int position)
    {
        SelectTab(position);
    }

    private View GetSeparator()
    {
        var separator = new View(mContext);
        // The separator is 1 pixel wide and as tall as the row, minus the top and bottom margins.
        var linearParams = new LinearLayout.LayoutParams(1, ViewGroup.LayoutParams.MatchParent);
        linearParams.SetMargins(0, mDividerMarginTop, 0, mDividerMarginBottom);
        separator.LayoutParameters = linearParams;

        // A divider drawable takes priority over the color; an empty color string falls back to
        // gray.
        if (mDividerDrawable != null)
        {
            separator.Background = mDividerDrawable;
        }
        else
        {
            var parsedColor = string.IsNullOrEmpty(mDividerColor) ? Color.Gray : Color.ParseColor(mDividerColor);
            separator.SetBackgroundColor(parsedColor);
        }
        return separator;
    }

    private void SelectTab(int position)
    {
    }
}
