/*
 * Wraps Android toasts and a Material yes/no dialog. Toasts may be requested from any thread and
 * are posted to the main looper when needed, while the dialog is built and shown on the caller's
 * thread.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Google.Android.Material.Dialog;

namespace Firebrigade.Core.Helpers;

public static class DialogHelper
{
    public static void ShowToastMessage(Context context, string message, ToastLength length = ToastLength.Short)
        => RunOnMainThread(() => Toast.MakeText(context, message, length)?.Show());

    public static void ShowToastMessage(Context context, int messageResId, ToastLength length = ToastLength.Short)
        => RunOnMainThread(() => Toast.MakeText(context, messageResId, length)?.Show());

    public static void ShowYesNoDialog(Activity activity, int titleResId, int messageResId, int positiveResId, int negativeResId,
        Action onPositiveAction, Action onNegativeAction)
    {
        new MaterialAlertDialogBuilder(activity)
            .SetTitle(titleResId)
            .SetMessage(messageResId)
            .SetPositiveButton(positiveResId, (_, _) => onPositiveAction())
            .SetNegativeButton(negativeResId, (_, _) => onNegativeAction())
            .Show();
    }

    // Toasts belong to the main thread; callers on background threads get theirs posted there.
    private static void RunOnMainThread(Action action)
    {
        // MyLooper is null on a thread without a looper, which also differs from MainLooper, so
        // such callers take the posting branch.
        if (Looper.MyLooper() == Looper.MainLooper)
            action();
        else
            new Handler(Looper.MainLooper!).Post(action);
    }
}
