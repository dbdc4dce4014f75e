/*
 * Binds a list of PhoneNumber entries to list rows, inflating or reusing the phone_row layout and
 * filling in the name, phone, filter texts and call-alert icon. Callers replace or splice the
 * backing list through AddItems. Rows report taps through the optional onClick callback. A row's
 * delete button removes the entry from the store and from the list, then refreshes the view.
 * Handlers read the row index from view tags at click time instead of capturing it.
 */
using System.Runtime.Versioning;
using Android.Views;
using Android.Widget;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;

namespace FirebrigadeSMS.App.Android.Adapters;

[SupportedOSPlatform("android28.0")]
public class PhoneListAdapter : BaseAdapter
{
    private readonly MainActivity owner;
    /// <summary>
    /// Holds the list reference the caller passed in, not a copy, until a splice builds a new list,
    /// so deletions also change the caller's list.
    /// </summary>
    private List<PhoneNumber> data;
    private readonly IPhoneNumbersStore _storePhoneNumber;
    private readonly LayoutInflater inflater;
    private readonly Action<PhoneNumber>? _onClick;

    public PhoneListAdapter(MainActivity activity, List<PhoneNumber> data, IPhoneNumbersStore store, Action<PhoneNumber>? onClick)
    {
        owner = activity;
        this.data = data;
        _storePhoneNumber = store;
        _onClick = onClick;
        inflater = LayoutInflater
        .FromContext(activity)
        .GetRequiredValueOfType<LayoutInflater>("activity");
    }

    public override int Count => data.Count;

    public override Java.Lang.Object GetItem(int position)
    {
        return data[position]!;
    }

    public List<PhoneNumber>? GetItems() => data;

    /// <summary>
    /// Ids are positions, so they shift after a deletion and do not stay tied to one entry.
    /// </summary>
    public override long GetItemId(int position)
    {
        return position;
    }

    public void AddItems(List<PhoneNumber> items) => AddItems(items, -1);

    /// <summary>
    /// Keeps the first offset existing entries and appends items after them, while -1 replaces the
    /// list with items. Example: 5 entries, offset 2 and 3 items give 5 entries; an offset above
    /// the count keeps all existing entries. Neither overload calls NotifyDataSetChanged.
    /// </summary>
    public void AddItems(List<PhoneNumber> items, int offset)
    {
        if (offset == -1)
        {
            data = items;
            return;
        }

        var allPhoneNumbers = new List<PhoneNumber>();

        for (int i = 0; i < offset && i < data.Count; i++)
        {
            allPhoneNumbers.Add(data[i]);
        }

        allPhoneNumbers.AddRange(items);
        data = allPhoneNumbers;
    }

    public override View GetView(int position, View? convertView, ViewGroup? parent)
    {
        var isNew = convertView == null;

        // A recycled row keeps its handlers, so the tag is reset on every bind because the same
        // view may now show another position.
        var rowView = (convertView ?? inflater
            .Inflate(Resource.Layout.phone_row, null)
            .GetRequiredValueOfType<View>("inflater.Inflate(Resource.Layout.phone_row, null)"))!;
        rowView.Tag = position;

        var item = data[position]!;
        var name = owner.GetString(Resource.String.name)!;
        var filter = owner.GetString(Resource.String.filter)!;
        var contains = owner.GetString(Resource.String.contains)!;

        var tvName = rowView.FindRequiredViewById<TextView>(Resource.Id.tv_row_name, "Resource.Id.tv_row_name");
        var tvStart = rowView.FindRequiredViewById<TextView>(Resource.Id.tv_row_filter_start, "Resource.Id.tv_row_filter_start");
        var tvContains = rowView.FindRequiredViewById<TextView>(Resource.Id.tv_row_filter_contains, "Resource.Id.tv_row_filter_contains");
        var ivCallAlert = rowView.FindRequiredViewById<ImageView>(Resource.Id.iv_call_alert, "Resource.Id.iv_call_alert");

        // Visibility is set in both branches because a reused row may carry the previous entry's
        // state; Gone removes the line from the layout.
        if (string.IsNullOrEmpty(item.FilterStart))
        {
            tvStart.Visibility = ViewStates.Gone;
        }
        else
        {
            tvStart.Visibility = ViewStates.Visible;
            tvStart.Text = filter + " " + item.FilterStart;
        }

        if (string.IsNullOrEmpty(item.FilterContains))
        {
            tvContains.Visibility = ViewStates.Gone;
        }
        else
        {
            tvContains.Visibility = ViewStates.Visible;
            tvContains.Text = contains + " " + item.FilterContains;
        }

        if (item.ActivateAlertForIncomingCall)
        {
            ivCallAlert.Visibility = ViewStates.Visible;
        }
        else
        {
            ivCallAlert.Visibility = ViewStates.Gone;
        }

        var tvPhone = rowView.FindRequiredViewById<TextView>(Resource.Id.tv_row_phone, "Resource.Id.tv_row_phone");
        tvPhone.Text = item.Phone;

        tvName.Text = name + " " + item.Name;

        var ibDelete = rowView.FindRequiredViewById<ImageButton>(Resource.Id.ib_delete_phone, "Resource.Id.ib_delete_phone");
        ibDelete.Tag = position;

        // Handlers go only on newly inflated rows, because attaching them on every bind would
        // stack duplicates and fire delete or click several times.
        if (isNew)
        {
            ibDelete.Click += (v, a) =>
            {
                // The button stays disabled during deletion and is re-enabled in finally even if
                // the delete throws; the toast shows only after success.
                ibDelete.Enabled = false;
                try
                {
                    DeletePhoneNumber(v);
                    DialogHelper.ShowToastMessage(owner, Resource.String.deleted, ToastLength.Short);
                }
                finally
                {
                    ibDelete.Enabled = true;
                }
            };

            rowView.Click += (v, a) =>
            {
                var clickedPosition =
                    (int)v
                    .GetRequiredValueOfType<View>("v")
                    .Tag!;
                var phone = data[clickedPosition]!;
                
                _onClick?.Invoke(phone);
            };
        }

        return rowView;
    }

    /// <summary>
    /// Reads the index from the sender's tag and deletes from the store before the list.
    /// NotifyDataSetChanged then rebinds the rows, so the tags match the shifted positions.
    /// </summary>
    private void DeletePhoneNumber(object? v)
    {
        var position = (int)v.GetRequiredValueOfType<View>("v").Tag!;
        var phone = data[position]!;
        _storePhoneNumber.Delete(phone);
        data.RemoveAt(position);
        NotifyDataSetChanged();
    }
}
