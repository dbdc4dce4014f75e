/*
 * Declares returning an Android View for a given integer position.
 */
using Android.Views;

namespace FirebrigadeSMS.App.Android.Interfaces;

public interface ITabsAdapter
{
    View GetView(int position);
}
