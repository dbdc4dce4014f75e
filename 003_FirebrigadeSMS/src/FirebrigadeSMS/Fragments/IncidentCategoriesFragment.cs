/*
 * Lists the stored incident categories and routes to the edit form to add or edit one. OnResume
 * rebuilds the list from the store through the loader service each time the screen shows, so
 * changes saved in the edit form appear on return. Tapping a row or the add button places an
 * EditIncidentCategoryFragment in the activity's secondary area and records the screen in the
 * activity's history stack. The import button hands over to the category service, and a fragment
 * result keyed "categories_imported" goes to CategoriesImportResultListener.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.Adapters;
using FirebrigadeSMS.Enums;
using FirebrigadeSMS.Interfaces;
using FirebrigadeSMS.Listeners;
using FirebrigadeSMS.App.Android;
using System;
using System.Runtime.Versioning;
using AndroidX.Fragment.App;
using Firebrigade.Core.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace FirebrigadeSMS.App.Android.Fragments;

[SupportedOSPlatform("android28.0")]
public class IncidentCategoriesFragment : Fragment
{
    private MainActivity _activity;
    private IAnalytics _analytics;
    private IIncidentCategoryStore _incidentCategoryStore;
    private IIncidentCategoryService _incidenCategoryService;
    private ILoaderService _loaderService;
    private IncidentCategoryListAdapter incidenCategoryListAdapter;
    private ImageButton ibImportCategories;
    private ListView lvIncidentCategories;
    private Button bAddIncidentCategory;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        _activity = Guard.GetRequiredValueOfType<MainActivity>(Activity, nameof(Activity));

        // Get required services
        var sp = App.ContainerScope!.ServiceProvider;
        _analytics = sp.GetRequiredService<IAnalytics>();
        _incidenCategoryService = sp.GetRequiredService<IIncidentCategoryService>();
        _loaderService = sp.GetRequiredService<ILoaderService>();
        _incidentCategoryStore = sp.GetRequiredService<IIncidentCategoryStore>();

        var view = Guard.GetRequiredValueOfType<View>(inflater.Inflate(Resource.Layout.fragment_incident_categories, container, false),
            "inflater.Inflate(Resource.Layout.fragment_incident_categories, container, false)");

        ibImportCategories = view.FindRequiredViewById<ImageButton>(Resource.Id.ib_import_categories, "Resource.Id.ib_import_categories");
        lvIncidentCategories = view.FindRequiredViewById<ListView>(Resource.Id.lv_cat_list, "Resource.Id.lv_cat_list");
        ibImportCategories.Click += (sender, e) =>
        {
            // Disabled only while the dialog call runs; finally re-enables it even if the call
            // throws.
            ibImportCategories.Enabled = false;
            try
            {
                _analytics.PublishInfo("Show import default inciden categories dialog.");
                ShowImportConfirmationDialog();
            }
            finally
            {
                ibImportCategories.Enabled = true;
            }
        };

        bAddIncidentCategory = view.FindRequiredViewById<Button>(Resource.Id.b_add_category, "Resource.Id.b_add_category");
        bAddIncidentCategory.Click += (a, b) =>
        {
            ShowCreateEditCategory(Resource.String.menu_add_inciden_category);
        };

        // Register result listener
        ParentFragmentManager.SetFragmentResultListener("categories_imported", this, new CategoriesImportResultListener(this));

        return view;
    }

    public override void OnResume()
    {
        base.OnResume();
        LoadIncidentCategoryListWithLoader();
    }

    private void ShowImportConfirmationDialog()
    {
        _incidenCategoryService!.ImportDefaultIncidentCategoriesWithModal(_activity);
    }

    public void LoadIncidentCategoryListWithLoader()
    {
        // Public, so other code can trigger a reload with the loader shown.
        _loaderService.RunWithLoader(_activity, () => LoadIncidentCategoryList());
    }

    /// <summary>
    /// Each call reads the store afresh and builds a new adapter whose click callback ignores null
    /// rows and opens the edit form for the row's Id. Exceptions are tracked and rethrown.
    /// </summary>
    public void LoadIncidentCategoryList()
    {
        try
        {
            var items = _incidentCategoryStore.GetAll();

            incidenCategoryListAdapter = new IncidentCategoryListAdapter(_activity, items, _incidentCategoryStore, (cat) =>
            {
                if (cat == null) { return; }
                ShowCreateEditCategory(Resource.String.menu_edit_incidenct_category, cat.Id);
            },
            _analytics,
            _loaderService);

            // The adapter swap is posted to the UI thread, so the method works on whichever thread
            // the loader service runs it.
            _activity.RunOnUiThread(() =>
            {
                lvIncidentCategories.Adapter = incidenCategoryListAdapter;
                incidenCategoryListAdapter.NotifyDataSetChanged();
            });
        }
        catch (Exception ex)
        {
            _analytics.TrackException(ex);
            throw;
        }
    }

    /// <summary>
    /// Only an edit passes catId, written as the "cat_id" string. Adding leaves the bundle empty,
    /// so the edit form starts a new category.
    /// </summary>
    private void ShowCreateEditCategory(int titleId, long? catId = null)
    {
        _activity.ChangeTitle(titleId);
        var fragment = new EditIncidentCategoryFragment();
        var args = new Bundle();
        if (catId.HasValue)
        {
            args.PutString("cat_id", catId.ToString());
        }
        fragment.Arguments = args;
        _activity.ReplaceSecondaryFragment(fragment);
        _activity.AddToTheHistoryStack(ApplicationScreens.EditIncidentCategory);
    }
}
