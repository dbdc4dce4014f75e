// Stands in for Android.Content Intent, ComponentName, BroadcastReceiver and ContentResolver (picked files and contacts).
using Android.OS;

namespace Android.Content
{
    public partial class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionPick = "android.intent.action.PICK";

        Bundle? _extras;

        public Intent() { }
        public Intent(Intent o)
        {
            (ComponentType, Action, Data, Flags) = (o.ComponentType, o.Action, o.Data, o.Flags);
            _extras = o._extras is null ? null : new Bundle(o._extras);
        }
        public Intent(Context packageContext, System.Type type) { ComponentType = type; }
        public Intent(string? action) { Action = action; }
        public Intent(string? action, Android.Net.Uri? uri) { Action = action; Data = uri; }

        internal System.Type? ComponentType { get; private set; }
        public ComponentName? Component => ComponentType is null ? null : new(AndroidStandIn.Phone.PackageName, ComponentType.FullName!);
        public string? Action { get; private set; }
        public Android.Net.Uri? Data { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Bundle? Extras => _extras is null ? null : new Bundle(_extras);
        internal Bundle ExtrasStore => _extras ??= new();
        internal string FilterKey => $"{Action}|{Data}|{ComponentType}";

        public Intent PutExtra(string name, string? value) { ExtrasStore.PutString(name, value); return this; }
        public Intent PutExtra(string name, long value) { ExtrasStore.PutLong(name, value); return this; }
        public Intent PutExtras(Bundle extras) { ExtrasStore.PutAll(extras); return this; }
        public string? GetStringExtra(string name) => _extras?.GetString(name);
        public long GetLongExtra(string name, long defaultValue) => _extras is null ? defaultValue : _extras.GetLong(name, defaultValue);

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetAction(string? action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri? data) { Data = data; return this; }

        // The phone has an activity for every system action the app sends (settings screens, browser, pickers).
        public ComponentName? ResolveActivity(Android.Content.PM.PackageManager pm) => Component ?? new ComponentName("android", Action ?? "");
    }

    [System.Flags] public enum ActivityFlags { ClearTop = 0x04000000, NewTask = 0x10000000, SingleTop = 0x20000000 }

    public sealed partial class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    public partial class ActivityNotFoundException : Java.Lang.Exception { }

    public abstract partial class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context? context, Intent? intent);
    }

    // Content on the phone: a picked file's name, size and bytes, and the picked contact's number and name.
    public partial class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// Every URI's path is opened as a local file path here, whatever its scheme or authority,
        /// where Android's ContentResolver sends content URIs to their content provider.
        /// </summary>
        public System.IO.Stream? OpenInputStream(Android.Net.Uri uri) => System.IO.File.OpenRead(uri.Path!);

        public Android.Database.ICursor? Query(Android.Net.Uri uri, string[]? projection, string? selection, string[]? selectionArgs, string? sortOrder)
        {
            // The selection, selectionArgs and sortOrder arguments are ignored. A contacts URI is
            // answered from its last path segment here, where Android queries the contacts
            // provider: for a segment of "0123 456 Ann", the leading run without letters, trimmed,
            // gives the number "0123 456" and the rest gives the name "Ann".
            if (uri.ToString().StartsWith("content://com.android.contacts/"))
            {
                // The picked contact as the host typed it: the number, then the display name (the number when it has none, as Android shows).
                var picked = System.IO.Path.GetFileName(uri.Path)!;
                var at = picked.TakeWhile(ch => !char.IsLetter(ch)).Count();
                var (number, name) = (picked[..at].Trim(), picked[at..]);
                return Row(projection!, c => c == Android.Provider.ContactsContract.CommonDataKinds.Phone.Number ? number
                    : c == Android.Provider.ContactsContract.Contacts.InterfaceConsts.DisplayName ? (name.Length > 0 ? name : number) : null);
            }
            if (uri.Path is not { } path || !System.IO.File.Exists(path)) return null;
            var file = new System.IO.FileInfo(path);
            return Row(projection ?? new[] { "_display_name", "_size" }, c => c switch { "_display_name" => file.Name, "_size" => file.Length.ToString(), _ => null });
        }

        static AndroidStandIn.ListCursor Row(string[] columns, System.Func<string, string?> value) => new(columns, new[] { columns.Select(value).ToArray() });
    }
}

namespace AndroidStandIn
{
    // An in-memory cursor over rows of strings.
    public partial class ListCursor : Java.Lang.Object, Android.Database.ICursor
    {
        readonly string[] _columns;
        readonly string?[][] _rows;
        int _position = -1;
        public ListCursor(string[] columns, string?[][] rows) { _columns = columns; _rows = rows; }
        public bool MoveToNext() => ++_position < _rows.Length;
        public bool MoveToFirst() => (_position = 0) < _rows.Length;
        public int GetColumnIndex(string columnName) => System.Array.IndexOf(_columns, columnName);
        public string? GetString(int columnIndex) => _rows[_position][columnIndex];
        public bool IsNull(int columnIndex) => _rows[_position][columnIndex] is null;
        public void Close() { }
    }
}
