/*
 * Declares a click callback that receives an integer tab position.
 */
namespace FirebrigadeSMS.App.Android.Interfaces;

public interface ITabClickListener
{
    void OnClick(int position);
}
