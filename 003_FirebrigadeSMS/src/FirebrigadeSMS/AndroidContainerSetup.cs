/*
 * Registers Android services in a dependency injection container: the given context, a SQLite
 * helper, a fused location client and a named HTTP client.
 */
using Android.Content;
using Android.Gms.Location;
using Firebrigade.Core;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android;

[SupportedOSPlatform("android28.0")]
public static class AndroidContainerSetup
{
    public static void RegisterAndroidServices(IServiceCollection services, Context context)
    {
        services.AddSingleton(context);
        services.AddSingleton<SQLiteHelper>();
        // Created on first resolve from the Context registered above, which it depends on.
        services.AddSingleton<IFusedLocationProviderClient>(provider => LocationServices.GetFusedLocationProviderClient(provider.GetRequiredService<Context>()));
        // Infinite timeout disables the client's own time limit.
        services.AddHttpClient("AppVersionControl", client => client.Timeout = Timeout.InfiniteTimeSpan);
    }
}
