/*
 * Lets a fragment pick a phone number from contacts. PickContact stores the callback and opens the
 * system picker, and the fragment must forward its OnActivityResult here, which reads the chosen
 * row's number and display name into the callback.
 */
using Android.Content;
using Android.Provider;
using FirebrigadeSMS.Helpers;

namespace FirebrigadeSMS.Pickers;

public class ContactPicker(AndroidX.Fragment.App.Fragment fragment)
{
    private Action<string?, string?>? _onPicked;

    public void PickContact(Action<string?, string?> onPicked)
    {
        _onPicked = onPicked;
        fragment.StartActivityForResult(new Intent(Intent.ActionPick, ContactsContract.CommonDataKinds.Phone.ContentUri), PermissionHelper.RequestContactPicker);
    }

    public void OnActivityResult(int requestCode, Result resultCode, Intent? data)
    {
        // Other request codes, a cancelled pick or missing data leave the callback uncalled.
        if (requestCode != PermissionHelper.RequestContactPicker || resultCode != Result.Ok || data?.Data == null)
            return;

        string[] projection = [ContactsContract.CommonDataKinds.Phone.Number, ContactsContract.Contacts.InterfaceConsts.DisplayName];
        using var cursor = fragment.RequireContext().ContentResolver?.Query(data.Data, projection, null, null, null);
        if (cursor?.MoveToFirst() == true)
            _onPicked?.Invoke(cursor.GetString(0), cursor.GetString(1));
    }
}
