// Stands in for Android.Provider.ContactsContract: the phone-number table the contact picker opens and its columns.
namespace Android.Provider
{
    public sealed partial class ContactsContract
    {
        public sealed partial class CommonDataKinds
        {
            public sealed partial class Phone
            {
                public static Android.Net.Uri? ContentUri => Android.Net.Uri.Parse("content://com.android.contacts/data/phones");
                public const string Number = "data1";
            }
        }

        public sealed partial class Contacts
        {
            public static partial class InterfaceConsts
            {
                public const string DisplayName = "display_name";
            }
        }
    }
}
