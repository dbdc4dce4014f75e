/*
 * Fills the permissions settings section with a RecyclerView of permission rows built by
 * PermissionHelper. The list is given a fixed height that fits every row, and the adapter is
 * attached only while the fragment has an activity to request permissions through. The section
 * adds no listeners of its own, because the row taps are handled inside PermissionAdapter.
 */
using Android.Content;
using AndroidX.Fragment.App;
using FirebrigadeSMS.Adapters;
using FirebrigadeSMS.App.Android.Controllers;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.ViewModels;
using static Firebrigade.Core.Extensions.GuardExtensions;
using static Firebrigade.Core.Helpers.Guard;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace FirebrigadeSMS.Controllers;

[SupportedOSPlatform("android28.0")]
public class SettingsSectionControllerPermissions : BaseSettingsSectionController 
{
    private readonly View _root;
    private readonly Fragment _fragment;
    private readonly Context _context;

    private RecyclerView rvPermissions;
    private PermissionAdapter permissionAdapter;

    public SettingsSectionControllerPermissions(View root, Fragment fragment)
    {
        // Both root and fragment must be non-null; the context comes from the root view.
        _root = root ?? throw new ArgumentNullException(nameof(root));
        _fragment = fragment ?? throw new ArgumentNullException(nameof(fragment));
        _context = _root.Context.GetRequiredValueOfType<Context>($"{nameof(_root)}.{nameof(_root.Context)}");

        Init();
    }

    public override void InitUIElements()
    {
        // ??= makes the view lookup happen only once.
        rvPermissions ??= _root.FindRequiredViewById<RecyclerView>(Resource.Id.rv_permissions);
    }

    public override void LoadDataForSection()
    {
        var permissions = PermissionHelper.GetPermissionItems(_context);

        // Every row is assumed to be 120 dp tall.
        var itemHeightDp = 120;
        float density = _context.Resources.DisplayMetrics.Density;

        // Converts dp to pixels for all rows. For example, 5 permissions at density 2.75 give 5 ×
        // 120 × 2.75 = 1650 px.
        int totalHeightPx = (int)(permissions.Count * itemHeightDp * density);

        var layoutParams = rvPermissions.LayoutParameters;
        layoutParams.Height = totalHeightPx;
        rvPermissions.LayoutParameters = layoutParams;

        // The adapter needs an activity to request permissions. Without one, the list keeps its
        // height but gets no layout manager or adapter.
        FragmentActivity? currentActivity = _fragment.Activity;

        if (currentActivity != null)
        {
            rvPermissions.SetLayoutManager(new LinearLayoutManager(_context));
            // A new adapter and permission list are built on each load, so the rows show the
            // permission state at that moment.
            permissionAdapter = new PermissionAdapter(currentActivity, _context, permissions);
            rvPermissions.SetAdapter(permissionAdapter);

            permissionAdapter.NotifyDataSetChanged();
        }

    }

    public override void RegisterListeners()
    {
    }
}
