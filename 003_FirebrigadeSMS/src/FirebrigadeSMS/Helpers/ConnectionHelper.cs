/*
 * Returns true only when an active network is connected and the URL's host resolves. The blocking
 * name lookup runs on a thread-pool thread, and a Java exception from the lookup gives false.
 */
using Android.Content;
using Android.Net;
using Java.Net;

namespace FirebrigadeSMS.Helpers;

public static class ConnectionHelper
{
    public static async Task<bool> IsConnectedAndResolvableAsync(Context context, string url)
    {
        var connectivityManager = context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
        if (connectivityManager?.ActiveNetworkInfo?.IsConnected != true)
            return false;

        try
        {
            return await Task.Run(() => InetAddress.GetByName(new System.Uri(url).Host) != null);
        }
        catch (Java.Lang.Exception)
        {
            return false;
        }
    }
}
