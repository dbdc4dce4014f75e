/*
 * Fetches the latest published version code over HTTP and compares it with the installed app's
 * version name. GetAvailableAppVersionAsync checks connectivity first, then sends a GET through
 * the "AppVersionControl" named client and reads the JSON field lastVersionCode. It reports every
 * failure path as null, not as an exception. IsVersionActualAsync builds on that result and
 * answers false whenever the remote or local version is unknown, so false means "outdated or
 * unknown".
 */
using Android.Content.PM;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using Newtonsoft.Json;
using VersionViewModel = Firebrigade.Core.Models.Logic.VersionViewModel;

namespace FirebrigadeSMS.Services
{
    [AutoInjectable<IAppVersionControlService>]
    public class AppVersionControlService : IAppVersionControlService
    {
        private IAnalytics _analytics;
        private readonly IHttpClientFactory _httpClientFactory;

        public AppVersionControlService(IAnalytics analytics, IHttpClientFactory httpClientFactory)
        {
            _analytics = analytics;
            _httpClientFactory = httpClientFactory;
        }

        public async Task<string?> GetAvailableAppVersionAsync(Android.Content.Context context, int timeout = 30)
        {
            try
            {
                // Offline devices are logged as info and return null before any request is built,
                // so no exception is tracked for them.
                if (!await ConnectionHelper.IsConnectedAndResolvableAsync(context, "https://versions.example/api/file/getLastVersionCodeFirebrigadeSms"))
                {
                    _analytics.PublishInfo("App version control service, device is without internet connection.");
                    return null;
                }

                var client = _httpClientFactory.CreateClient("AppVersionControl");
                using var request = new HttpRequestMessage(HttpMethod.Get, "https://versions.example/api/file/getLastVersionCodeFirebrigadeSms");
                // One token covers both sending and reading the body, so the default 30 limits the
                // whole exchange to 30 seconds, not each step.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeout));
                var response = await client.SendAsync(request, cts.Token).ConfigureAwait(false);

                // A non-success status returns null quietly, without any analytics entry.
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }

                var jsonContent = await response.Content.ReadAsStringAsync(cts.Token).ConfigureAwait(false);
                var versionInfo = JsonConvert.DeserializeObject<VersionViewModel>(jsonContent);

                // A missing object and an empty field are treated the same as no answer.
                if (versionInfo == null || string.IsNullOrEmpty(versionInfo.lastVersionCode))
                {
                    return null;
                }

                return versionInfo.lastVersionCode;
            }
            catch (TaskCanceledException ex) when (ex.CancellationToken.IsCancellationRequested)
            {
                // The filter lets only cancellations of the token's own request through here,
                // which here means the timeout fired; any other TaskCanceledException falls to the
                // general catch below.
                _analytics.TrackException(new Exception($"Request timeout exceeded ({timeout}s)", ex));
                return null;
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
                return null;
            }
        }

        public async Task<bool> IsVersionActualAsync(Android.Content.Context context, int timeout = 30)
        {
            // Any failure above yields null or empty, which ends here as false.
            var availableVersion = await GetAvailableAppVersionAsync(context, timeout);

            if (string.IsNullOrEmpty(availableVersion))
            {
                return false;
            }

            var packageManager = Guard.GetRequiredValueOfType<PackageManager>(context.PackageManager);
            var packageInfo = packageManager.GetPackageInfo(context.PackageName!, 0);
            var currentVersion = packageInfo?.VersionName;

            if (string.IsNullOrEmpty(currentVersion))
            {
                return false;
            }

            // This is an exact ordinal string match against VersionName, so "1.2" and "1.2.0"
            // count as different.
            return currentVersion.Equals(availableVersion);
        }
    }
}
