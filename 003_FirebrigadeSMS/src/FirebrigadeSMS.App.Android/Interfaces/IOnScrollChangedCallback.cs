/*
 * Declares one callback, OnScroll, that receives four integer arguments.
 */
namespace FirebrigadeSMS.App.Android.Interfaces;

public interface IOnScrollChangedCallback
{
    void OnScroll(int l, int t, int oldl, int oldt);
}
