/*
 * Fans out ViewPager2 page-change callbacks to every registered listener, so several callbacks can
 * share one registration on the pager.
 */
using AndroidX.ViewPager2.Widget;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android.ViewPagerExtensions;

[SupportedOSPlatform("android28.0")]
public class ViewPagerObserver : ViewPager2.OnPageChangeCallback
{
    /// <summary>
    /// Nothing prevents adding the same listener twice, and a listener added twice is called twice
    /// per event.
    /// </summary>
    public void AddListener(ViewPager2.OnPageChangeCallback listener)
    {
        mListeners.Add(listener);
    }

    public override void OnPageScrollStateChanged(int state)
    {
        // Listeners are called in the order they were added.
        foreach (var listener in mListeners)
        {
            listener.OnPageScrollStateChanged(state);
        }
    }

    public override void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
    {
        foreach (var listener in mListeners)
        {
            listener.OnPageScrolled(position, positionOffset, positionOffsetPixels);
        }
    }

    public override void OnPageSelected(int position)
    {
        foreach (var listener in mListeners)
        {
            listener.OnPageSelected(position);
        }
    }

    private List<ViewPager2.OnPageChangeCallback> mListeners = new List<ViewPager2.OnPageChangeCallback>();
}
