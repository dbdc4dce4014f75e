/*
 * Declares setting a highlight level as an integer percentage.
 */
namespace FirebrigadeSMS.App.Android.Interfaces;

public interface ISwipeyTab
{
    void SetHighlightPercentage(int percent);
}
