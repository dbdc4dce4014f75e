/*
 * Checks for a newer app version and notifies the user. It asks the version control service for
 * the published version name and compares it with the installed package's version name. When the
 * two differ, it logs the event and asks the notification manager to show an update notification.
 * An empty or null published version ends the check with no notification. The class is registered
 * as a singleton, so one instance and its collaborators serve every check.
 */
#nullable enable

using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.Managers;

[SupportedOSPlatform("android28.0")]
[AutoInjectable<IAppVersionControlManager>(Lifetime = ServiceLifetime.Singleton)]
public class AppVersionControlManager : IAppVersionControlManager
{
    private readonly Context _context;
    private readonly IAppVersionControlService _appVersionControlService;
    private readonly IAnalytics _analytics;
    private INotificationManager _appNotificationManager;

    public AppVersionControlManager(Context context, IAppVersionControlService appVersionControlService, IAnalytics analytics, INotificationManager appNotificationManager)
    {
        _context = context;
        _appVersionControlService = appVersionControlService;
        _analytics = analytics;
        _appNotificationManager = appNotificationManager;
    }

    public async Task AppVersionCheckAsync()
    {
        _analytics.PublishInfo("Periodic version control running.");
        if (await IsAccessibleUpdateAsync())
        {
            _analytics.PublishInfo("Backbround worker - new version is available - show notification.");
            _appNotificationManager.ShowAppAvailableUpdateNotification();
        }
    }

    private async Task<bool> IsAccessibleUpdateAsync()
    {
        var availableVersion = await _appVersionControlService.GetAvailableAppVersionAsync(_context, 10);
        if (string.IsNullOrEmpty(availableVersion))
            return false;
        var packageManager = Guard.GetRequiredValueOfType(_context.PackageManager, "_context.PackageManager");

        var packageInfo = packageManager.GetPackageInfo(_context.PackageName, 0);

        var currentAppVersion = packageInfo?.VersionName;
        // Any difference counts as an update and case is ignored: "1.2.0" vs "1.2.0" gives false,
        // "1.3.0" vs "1.2.0" gives true, and a null installed version against a non-empty one also
        // gives true.
        return !string.Equals(currentAppVersion, availableVersion, StringComparison.OrdinalIgnoreCase);
    }
}
