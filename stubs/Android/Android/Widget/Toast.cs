// Stands in for Android.Widget.Toast: a shown toast is printed as "toast: <text>" and kept in Phone.Toasts.
namespace Android.Widget
{
    public partial class Toast : Java.Lang.Object
    {
        Toast(string? text, ToastLength duration) { Text = text; Duration = duration; }
        public string? Text { get; }
        public ToastLength Duration { get; }

        public static Toast? MakeText(Android.Content.Context? context, string? text, ToastLength duration) => new(text, duration);
        public static Toast? MakeText(Android.Content.Context? context, int resId, ToastLength duration) => new(context!.GetString(resId), duration);

        /// <summary>
        /// Duration has no effect here; the text is recorded at once, not shown for a time.
        /// </summary>
        public void Show()
        {
            lock (AndroidStandIn.Phone.Toasts) AndroidStandIn.Phone.Toasts.Add(Text ?? "");
            AndroidStandIn.Phone.Print("toast", Text ?? "");
        }
    }

    public enum ToastLength { Short, Long }
}

namespace AndroidStandIn
{
    public static partial class Phone
    {
        public static readonly List<string> Toasts = new();
    }
}
