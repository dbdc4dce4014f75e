/*
 * Lists incident categories as rows showing name, key filter, priority and colour swatch, and lets
 * the user open or delete each one. Each row view keeps its current list position in its Tag, and
 * so does its delete button. Click handlers are attached only when a row is first inflated, and
 * they read the position from Tag when clicked, so a recycled view acts on the row it currently
 * shows. Deletion is run through the loader service: the store is changed first, then the
 * in-memory list and the view on the UI thread.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using System.Collections.Generic;
using static Firebrigade.Core.Extensions.GuardExtensions;
using static Firebrigade.Core.Helpers.Guard;
using FirebrigadeSMS.Interfaces;

namespace FirebrigadeSMS.Adapters;

[SupportedOSPlatform("android28.0")]
public class IncidentCategoryListAdapter : BaseAdapter
{
    private readonly App.Android.MainActivity _mainActivity;
    /// <summary>
    /// Not readonly because AddItems swaps in a new list. GetItems returns this same instance, not
    /// a copy.
    /// </summary>
    private List<IncidentCategory> data;
    private readonly IIncidentCategoryStore incidentCategoryStore;
    private readonly IAnalytics _analytics;
    private readonly ILoaderService _loaderService;
    private readonly LayoutInflater inflater;
    private readonly Action<IncidentCategory> _onClick;

    public IncidentCategoryListAdapter(
        App.Android.MainActivity activity,
        List<IncidentCategory> data,
        IIncidentCategoryStore incidentCategoryStore,
        Action<IncidentCategory> onClick,
        IAnalytics analytics,
        ILoaderService loaderService)
    {
        _mainActivity = activity;
        this.data = data;
        this.incidentCategoryStore = incidentCategoryStore;
        _onClick = onClick;
        _loaderService = loaderService;
        inflater = LayoutInflater.FromContext(activity).GetRequiredValueOfType<LayoutInflater>(nameof(activity));
        this._analytics = analytics;
    }

    public override int Count => data.Count;

    public override Java.Lang.Object? GetItem(int position)
    {
        return data[position];
    }

    public List<IncidentCategory> GetItems()
    {
        return data;
    }

    public override long GetItemId(int position)
    {
        return position;
    }

    public void AddItems(List<IncidentCategory> items)
    {
        // Passing -1 replaces the whole list.
        AddItems(items, -1);
    }

    /// <summary>
    /// With offset -1 the given list becomes the data. Otherwise the first offset items are kept
    /// and the new items are appended; for example 5 existing items, offset 2 and 3 new items give
    /// 5 items. An offset past the end keeps everything. This method calls no NotifyDataSetChanged.
    /// </summary>
    public void AddItems(List<IncidentCategory> items, int offset)
    {
        if (offset == -1)
        {
            data = items;
        }
        else
        {
            var newData = new List<IncidentCategory>();
            for (var i = 0; i < offset && i < data.Count; i++)
            {
                newData.Add(data[i]);
            }
            newData.AddRange(items);
            data = newData;
        }
    }


    public override View GetView(int position, View? convertView, ViewGroup? parent)
    {
        var itemIsNew = convertView == null;
        View v = convertView ?? inflater.Inflate(Resource.Layout.incident_category_row, null)
            .GetRequiredValueOfType<View>("inflater.Inflate(Resource.Layout.incident_category_row, null)");

        // Refreshed on every bind, so a reused view's click handler resolves to the row now shown.
        v.Tag = position;
        var item = data[position];
        // Priority is shown 1-based, so the first row displays 1.
        var prio = position + 1;

        var name = v.FindRequiredViewById<TextView>(Resource.Id.tv_row_incident_category_name);
        var keyfilter = v.FindRequiredViewById<TextView>(Resource.Id.tv_row_incident_category_key_filter);
        var priority = v.FindRequiredViewById<TextView>(Resource.Id.tv_row_incident_category_priority);
        var color = v.FindRequiredViewById<View>(Resource.Id.v_row_incident_category_color);
        var deleteIncidentCategory = v.FindRequiredViewById<ImageButton>(Resource.Id.ib_delete_incident_category);

        name.Text = item.Name;
        keyfilter.Text = item.KeyFiletr;
        priority.Text = prio.ToString();
        color.SetBackgroundColor(new(item.Color));
        // The delete handler receives this button as its sender and reads its Tag, so the button
        // needs the position too.
        deleteIncidentCategory.Tag = position;

        // Handlers are attached once per inflated view, so rebinding a recycled view does not add
        // them again.
        if (itemIsNew)
        {
            deleteIncidentCategory.Click += (v, a) =>
            {
                // Disabled while the delete runs through the loader, and re-enabled when
                // RunWithLoader returns or throws.
                deleteIncidentCategory.Enabled = false;

                try
                {
                    _loaderService.RunWithLoader(_mainActivity, () => DeleteIncidentCategory(v));
                }
                finally
                {
                    deleteIncidentCategory.Enabled = true;
                }
            };

            v.Click += (v, a) =>
            {
                // Here v is the clicked row view. Its Tag holds the position set by the latest
                // bind.
                var pos = (int)v.GetRequiredValueOfType<View>(nameof(v)).Tag;
                var incidentCategory = data[pos];
                _onClick?.Invoke(incidentCategory);
            };
        }

        return v;
    }

    private void DeleteIncidentCategory(object v)
    {
        try
        {
            // v is the delete button, whose Tag holds the row position.
            var vw = v.GetRequiredValueOfType<View>(nameof(v));
            var pos = (int)vw.Tag;
            var incidentCategory = data[pos];
            
            // Delete from database first
            incidentCategoryStore.Delete(incidentCategory);

            // Then update the UI
            _mainActivity.RunOnUiThread(() =>
            {
                // pos was read before the store delete, so it names the row that was deleted.
                // Removing it shifts later rows up, and the following refresh rebinds their Tags.
                data.RemoveAt(pos);
                NotifyDataSetChanged();
                DialogHelper.ShowToastMessage(_mainActivity, Resource.String.message_operation_done, ToastLength.Short);
            });
        }
        catch (System.Exception ex)
        {
            // The exception is reported and then rethrown, so the caller still sees the failure.
            _analytics.TrackException(ex);
            throw;
        }
    }
}
