using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Firebrigade.Core.Enums;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Java.Text;
using Java.Util;

namespace FirebrigadeSMS.App.Android.Adapters;

/// <summary>
/// ListView adapter for that contains AlertRecords
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("android28.0")]
public class AlarmsListAdapter : BaseAdapter
{
    private readonly MainActivity mainActivity;
    /// <summary>
    /// AddItems with offset -1 stores the caller's list itself, so deletions here also change that
    /// list.
    /// </summary>
    private List<AlarmRecord> data; //the underlying dataset of this adapter
    private readonly IAlarmsStore alarmStore;
    private readonly IAnalytics analytics;
    private readonly LayoutInflater inflater;

    public AlarmsListAdapter(MainActivity activity, List<AlarmRecord> data, IAlarmsStore store, IAnalytics analytics)
    {
        this.mainActivity = activity;
        this.data = data;
        this.alarmStore = store;
        this.analytics = analytics;
        this.inflater = Guard.GetRequiredValueOfType<LayoutInflater>(
            this.mainActivity.GetSystemService(Context.LayoutInflaterService));
    }

    /// <summary>
    /// The total count of the Items(records) of the ListView
    /// </summary>
    public override int Count => data.Count();

    /// <summary>
    /// Gets the item of clickcount, of the list
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    public override Java.Lang.Object GetItem(int position)
    {
        return data[position];
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<AlarmRecord> GetItems()
    {
        return data;
    }

    /// <summary>
    /// Gets the id of a clickcount(its data), by the specific position provided
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    public override long GetItemId(int position)
    {
        // we return the position instead of some ID
        return position;
    }

    public void AddItems(List<AlarmRecord> items)
    {
        AddItems(items, -1);
    }

    /// <summary>
    /// With offset -1 the whole list is replaced by items. Otherwise the first offset records are
    /// kept, capped at the current count, and items are appended. Anything after offset is dropped.
    /// For example, 10 records with offset 4 and 3 items gives 7 records. Any other negative offset
    /// keeps none.
    /// </summary>
    public void AddItems(List<AlarmRecord> items, int offset)
    {
        if (offset == -1)
        {
            this.data = items;
            return;
        }

        var allRecords = new List<AlarmRecord>();
        for (int i = 0; i < offset && i < this.data.Count; i++)
        {
            allRecords.Add(this.data[i]);
        }

        allRecords.AddRange(items);

        this.data = allRecords;
    }

    /// <summary>
    /// Gets the view of a row of the list, to be rendered (recycled or new one)
    /// </summary>
    /// <param name="position"></param>
    /// <param name="convertView"></param>
    /// <param name="parent"></param>
    /// <returns></returns>
    public override View GetView(int position, View convertView, ViewGroup parent)
    {
        // Only freshly inflated rows get the click handler, so a recycled row never gets a second
        // one.
        bool isNew = convertView == null;
        View view = convertView ?? Guard.GetRequiredValueOfType<View>(this.inflater.Inflate(Resource.Layout.alarm_record_row, null));

        //we collect the data of the clickcount in this specific row position
        AlarmRecord record = data[position];

        // the contact(the id of the entity that responded) and the timestamp of the record are shown in title
        var headline = view.FindRequiredViewById<TextView>(Resource.Id.tv_headline);
        var content = view.FindRequiredViewById<TextView>(Resource.Id.tv_content);
        var deleteButton = view.FindRequiredViewById<ImageButton>(Resource.Id.ib_record_delete);

        // NEW UI
        View statusBarColor = view.FindRequiredViewById<View>(Resource.Id.v_status_bar_color);
        View reactionDot = view.FindRequiredViewById<View>(Resource.Id.v_reaction_dot);
        TextView tvReactionTime = view.FindRequiredViewById<TextView>(Resource.Id.tv_alert_reaction_time);
        TextView tvReachedStation = view.FindRequiredViewById<TextView>(Resource.Id.tv_alert_reached_station);

        // SimpleDateFormat is a Java object, so it is disposed here. It formats in the device's
        // default time zone.
        using (SimpleDateFormat formatter = new SimpleDateFormat("dd.MM.yyyy HH:mm:ss"))
        {
            string formatted = formatter.Format(new Date(record.Date.ToUnixTimeMilliseconds()));
            // The contact name appears in parentheses only when it is set and differs from
            // Contact.
            headline.Text = record.Contact == record.ContactName || string.IsNullOrEmpty(record.ContactName)
                ? formatted + " - " + record.Contact
                : $"{formatted} - {record.Contact} ({record.ContactName})";
        }

        var reactionTime = record.ReactionTimeFormatted;
        // Every branch sets Visibility explicitly, because a recycled row may still carry the
        // state of another record.
        if (!string.IsNullOrEmpty(reactionTime))
        {
            tvReactionTime.Text = mainActivity.GetString(Resource.String.alert_reaction_time, reactionTime);
            tvReactionTime.Visibility = ViewStates.Visible;
        }
        else
        {
            tvReactionTime.Visibility = ViewStates.Gone;
        }

        var reachedStation = record.TimeToStationFormatted;
        if (!string.IsNullOrEmpty(reachedStation))
        {
            tvReachedStation.Text = mainActivity.GetString(Resource.String.alert_reached_station, reachedStation);
            tvReachedStation.Visibility = ViewStates.Visible;
        }
        else
        {
            tvReachedStation.Visibility = ViewStates.Gone;
        }

        // Unknown and any unlisted reaction show gray.
        switch (record.Reaction)
        {
            case AlertReaction.ResponsePositive:
                reactionDot.SetBackgroundColor(Color.Green);
                break;
            case AlertReaction.ResponseNegative:
                reactionDot.SetBackgroundColor(Color.Red);
                break;
            case AlertReaction.Unknown:
            default:
                reactionDot.SetBackgroundColor(Color.Gray);
                break;
        }

        if (record.Color.HasValue)
        {
            statusBarColor.SetBackgroundColor(new Color(record.Color.Value));
        }
        else statusBarColor.Background = null;

        content.Text = record.Message;

        //we also need to provide the position of this specific clickcount so it can be deleted
        deleteButton.Tag = position;

        //listen for clicks on the delete records button - only do this once on creation
        // We only add `Click` once during initial creation, in an effort to mirror
        // https://download.microsoft.com/download/1/6/9/169a8f78-0279-4bb3-a967-fdce6dc5596c/Xamarin.Android_Performance.pdf
        if (isNew)
        {
            // The handler is attached once but reads the button's Tag when clicked. That Tag is
            // rewritten on every bind, so the current position is deleted.
            deleteButton.Click += (v, a) =>
            {
                // Disabled during the delete to block repeat clicks. It is re-enabled in finally,
                // even when the exception propagates.
                deleteButton.Enabled = false;
                try
                {
                    DeleteAlertRecord(v);
                    DialogHelper.ShowToastMessage(mainActivity, Resource.String.record_delete_confirmation);
                }
                finally
                {
                    deleteButton.Enabled = true;
                }
            };
        }

        return view;
    }

    /// <summary>
    /// Delete an alert by a passed view, with the assistance of database,
    /// maintaining UI updated
    /// </summary>
    private void DeleteAlertRecord(object v)
    {
        try
        {
            var view = Guard.GetRequiredValueOfType<View>(v, nameof(v));
            int position = (int)view.Tag;
            AlarmRecord record = data[position];

            // The store delete runs first; if it throws, the list and the UI stay unchanged.
            this.alarmStore.Delete(record);
            data.RemoveAt(position);
            
            NotifyDataSetChanged(); //refresh UI to account for cleared alert
        }
        catch (Exception ex)
        {
            // Reported, then rethrown to the click handler.
            analytics.TrackException(ex);
            throw;
        }
    }
}
