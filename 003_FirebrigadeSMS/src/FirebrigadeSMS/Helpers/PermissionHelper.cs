/*
 * Decides which Android permissions the app still lacks and sends the user to grant them. A fixed
 * catalog of permission items is first filtered by ShouldCheckPermission, which drops entries that
 * do not apply to the running OS version. HasPermission then tests each remaining entry. Missing
 * permissions are split by IsSpecialPermission: ordinary ones go to the runtime permission dialog
 * under REQUEST_PERMISSIONS. Special ones cannot be granted by that dialog, so each opens its own
 * settings screen under REQUEST_SPECIAL_PERMISSION. The catalog items are shared static objects
 * whose IsGranted flag GetPermissionItems overwrites on every call.
 */
using System.Runtime.Versioning;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using FirebrigadeSMS.ViewModels;
using Firebrigade.Core.Helpers;
using static Android.Manifest;
using static AndroidX.Core.App.ActivityCompat;
using Settings = Android.Provider.Settings;

namespace FirebrigadeSMS.Helpers;

/// <summary>
/// All members are static; the only state that changes is the IsGranted flag on the catalog items.
/// The platform attribute limits callers to API level 28 and above.
/// </summary>
[SupportedOSPlatform("android28.0")]
public static class PermissionHelper
{
    /// <summary>
    /// Catalog used both for display and for scanning missing permissions, and its order is the
    /// display order within each group returned by GetPermissionItems. ReadPhoneState and
    /// ReadPhoneNumbers use the same title and description strings, so they appear as two rows with
    /// identical text.
    /// </summary>
    private static readonly List<PermissionItemViewModel> PERMISSION_ITEMS =
    [
        new(Permission.ReceiveSms, Resource.String.permission_sms, Resource.String.permission_sms_description),
        new(Permission.SendSms, Resource.String.permission_send_sms, Resource.String.permission_send_sms_description),
        new(Permission.ReceiveBootCompleted, Resource.String.permission_boot_completed, Resource.String.permission_boot_completed_description),
        new(Permission.Internet, Resource.String.permission_internet, Resource.String.permission_internet_description),
        new(Permission.AccessNetworkState, Resource.String.permission_network_state, Resource.String.permission_network_state_description),
        new(Permission.Vibrate, Resource.String.permission_vibrate, Resource.String.permission_vibrate_description),
        new(Permission.WakeLock, Resource.String.permission_wake_lock, Resource.String.permission_wake_lock_description),
        new(Permission.DisableKeyguard, Resource.String.permission_keyguard, Resource.String.permission_keyguard_description),
        new(Permission.ReadPhoneState, Resource.String.permission_read_phone_state, Resource.String.permission_read_phone_state_description),
        new(Permission.ReadPhoneNumbers, Resource.String.permission_read_phone_state, Resource.String.permission_read_phone_state_description),
        new(Permission.AccessWifiState, Resource.String.permission_wifi_state, Resource.String.permission_wifi_state_description),
        new(Permission.PostNotifications, Resource.String.permission_notifications, Resource.String.permission_notifications_description),
        new(Permission.UseFullScreenIntent, Resource.String.permission_fullscreen_intent, Resource.String.permission_fullscreen_intent_description),
        new(Permission.ReadContacts, Resource.String.permission_read_contacts, Resource.String.permission_read_contacts_description),
        new(Permission.SystemAlertWindow, Resource.String.permission_system_alert_window, Resource.String.permission_system_alert_window_description),
        new(Permission.Camera, Resource.String.permission_camera, Resource.String.permission_camera_description),
        new(Permission.Flashlight, Resource.String.permission_flashlight, Resource.String.permission_flashlight_description),
        new(Permission.RequestCompanionRunInBackground, Resource.String.permission_companion_device_manager, Resource.String.permission_companion_device_manager_description),
        new(Permission.WriteExternalStorage, Resource.String.permission_external_storage, Resource.String.permission_external_storage_description),
        new(Permission.RequestIgnoreBatteryOptimizations, Resource.String.permission_ignore_battery_optimizations, Resource.String.permission_ignore_battery_optimizations_description),
        new(Permission.ForegroundService, Resource.String.permission_foreground_service, Resource.String.permission_foreground_service_description),
        new(Permission.BindNotificationListenerService, Resource.String.permission_notification_service, Resource.String.permission_notification_service_description),
        new(Permission.AccessNotificationPolicy, Resource.String.permission_notification_policy, Resource.String.permission_notification_policy_description),
        new(Permission.AccessFineLocation, Resource.String.permission_fine_location, Resource.String.permission_fine_location_description),
        new(Permission.AccessBackgroundLocation, Resource.String.permission_background_location, Resource.String.permission_background_location_description)
    ];

    /// <summary>
    /// Permissions whose absence HasOnlyOptionalPermissionsMissing tolerates; HasMissingPermission
    /// still counts them as missing.
    /// </summary>
    private static readonly HashSet<string> OPTIONAL_PERMISSIONS =
    [
        Permission.BindNotificationListenerService
    ];

    /// <summary>
    /// Request code sent with runtime permission dialogs, so the activity's result callback can
    /// match the user's answer.
    /// </summary>
    public const int REQUEST_PERMISSIONS = 1001;
    /// <summary>
    /// Request code for settings screens opened with StartActivityForResult, both for special
    /// permissions and for Do Not Disturb access.
    /// </summary>
    public const int REQUEST_SPECIAL_PERMISSION = 1002;
    /// <summary>
    /// A third request code, kept distinct from the other two so result handlers can tell the
    /// requests apart.
    /// </summary>
    public const int RequestContactPicker = 1003;

    /// <summary>
    /// False below ApiAndroid6, where HasPermission reports every permission as held without asking
    /// the system.
    /// </summary>
    public static bool MustCheckPermission =>
        (int)Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid6;

    public static bool HasPermission(Context context, string permission)
    {
        if (!MustCheckPermission)
        {
            return true;
        }

        // Permissions the runtime dialog cannot grant are read from their own system sources.
        // ManageExternalStorage also needs ApiAndroid11 before the storage-manager flag is read.
        // WriteExternalStorage counts as granted only below ApiAndroid10, and
        // ShouldCheckPermission skips it from that version on, so it never shows up as missing
        // there.
        return permission switch
        {
            Permission.SystemAlertWindow => Settings.CanDrawOverlays(context),
            Permission.AccessNotificationPolicy => HasDoNotDisturbPermission(context),
            Permission.UseFullScreenIntent => HasFullScreenIntentPermission(context),
            Permission.ManageExternalStorage => (int)Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid11 && Android.OS.Environment.IsExternalStorageManager,
            Permission.BindNotificationListenerService => IsNotificationListenerEnabled(context),
            Permission.WriteExternalStorage => (int)Build.VERSION.SdkInt < AndroidConstants.ApiAndroid10 && ContextCompat.CheckSelfPermission(context, permission) == Android.Content.PM.Permission.Granted,
            _ => ContextCompat.CheckSelfPermission(context, permission) == Android.Content.PM.Permission.Granted
        };
    }

    /// <summary>
    /// Returns true only when both SEND_SMS and READ_PHONE_STATE are held. Otherwise it starts a
    /// request for each missing one and returns false right away, because the user's answer arrives
    /// later. Callers must try again after the grant.
    /// </summary>
    public static bool HasSendSmsPermission(Activity activity)
    {
        var hasSendSms = HasPermission(activity, Permission.SendSms);
        var hasPhoneState = HasPermission(activity, Permission.ReadPhoneState);
        if (hasSendSms && hasPhoneState)
        {
            return true;
        }

        if (!hasSendSms)
        {
            RequestPermission(activity, Permission.SendSms);
        }
        if (!hasPhoneState)
        {
            RequestPermission(activity, Permission.ReadPhoneState);
        }
        return false;
    }

    public static bool HasMissingPermission(Context context)
    {
        // True as soon as any applicable catalog entry is not held, optional entries included.
        return PERMISSION_ITEMS.Any(p => ShouldCheckPermission(p.Permission) && !HasPermission(context, p.Permission));
    }

    /// <summary>
    /// Examples: with nothing missing, the sequence is empty and All returns true. With only the
    /// notification listener missing, the result is true. With the listener and SEND_SMS missing,
    /// the result is false, because SEND_SMS is not optional. Check HasMissingPermission first to
    /// tell "nothing missing" apart from "only optional missing".
    /// </summary>
    public static bool HasOnlyOptionalPermissionsMissing(Context context)
    {
        return PERMISSION_ITEMS
            .Where(p => ShouldCheckPermission(p.Permission) &&
                        !HasPermission(context, p.Permission))
            .Select(p => p.Permission)
            .All(p => OPTIONAL_PERMISSIONS.Contains(p));
    }

    public static List<PermissionItemViewModel> GetPermissionItems(Context context)
    {
        // Refreshes IsGranted on every catalog entry, including entries filtered out below, so the
        // shared items always hold the latest state.
        foreach (var item in PERMISSION_ITEMS)
        {
            item.IsGranted = HasPermission(context, item.Permission);
        }

        // OrderBy on a bool puts false first, so missing permissions come to the top. OrderBy is
        // stable, so catalog order is kept within each group. The list is new but holds the same
        // item objects.
        return PERMISSION_ITEMS.Where(p => ShouldCheckPermission(p.Permission)).OrderBy(x => x.IsGranted).ToList();
    }

    /// <summary>
    /// Asks for everything missing at once: one runtime dialog covers all ordinary permissions,
    /// then one settings screen opens per special permission. This can launch several
    /// StartActivityForResult calls back to back, all with REQUEST_SPECIAL_PERMISSION.
    /// </summary>
    public static void CheckAndRequestPermissions(Activity activity)
    {
        var missingPermissions = PERMISSION_ITEMS
                                    .Where(p => ShouldCheckPermission(p.Permission) && !HasPermission(activity, p.Permission))
                                    .ToList();

        // Needed permissions for dangerous permissions
        var regularPermissions = missingPermissions
                                    .Where(p => !IsSpecialPermission(p.Permission))
                                    .Select(p => p.Permission)
                                    .ToArray();

        // Special permissions that cannot be requested directly
        var specialPermissions = missingPermissions
                                    .Where(p => IsSpecialPermission(p.Permission))
                                    .Select(p => p.Permission)
                                    .ToList();

        // Skipping an empty array avoids launching a dialog with nothing to ask.
        if (regularPermissions.Length > 0)
        {
            activity.RequestPermissions(regularPermissions, REQUEST_PERMISSIONS);
        }

        foreach (var permission in specialPermissions)
        {
            OpenSpecialPermissionSettings(activity, permission);
        }

        // Special handling for Android 10+ (background location)
        if ((int)Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid10)
        {
            // Background location is pursued only when fine location is already held.
            // RequestPermission treats it as special and opens this app's details screen.
            var hasFineLocation = HasPermission(activity, Permission.AccessFineLocation);
            var hasBackgroundLocation = HasPermission(activity, Permission.AccessBackgroundLocation);

            if (hasFineLocation && !hasBackgroundLocation)
            {
                RequestPermission(activity, Permission.AccessBackgroundLocation);
            }
        }
    }

    /// <summary>
    /// Asks only for what an incoming SMS alert needs: RECEIVE_SMS always, and POST_NOTIFICATIONS
    /// from ApiAndroid13, where it became a runtime permission.
    /// </summary>
    public static void CheckAndRequestAlertPermissions(Activity activity)
    {
        var missingPermissions = new List<string>
        {
            Permission.ReceiveSms
        };

        if ((int)Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid13)
        {
            missingPermissions.Add(Permission.PostNotifications);
        }

        // Only the permissions not yet held go into the single dialog; if all are held, no dialog
        // is shown.
        var regularPermissions = missingPermissions
                                    .Where(permission => !HasPermission(activity, permission))
                                    .ToArray();

        if (regularPermissions.Length > 0)
        {
            activity.RequestPermissions(regularPermissions, REQUEST_PERMISSIONS);
        }
    }

    /// <summary>
    /// Does nothing when the permission is already held, and routes special permissions to their
    /// settings screen. For an ordinary permission, the dialog is shown only when the system says a
    /// rationale should be shown. Otherwise the user is sent to the app's details screen to grant
    /// it by hand.
    /// </summary>
    public static void RequestPermission(Activity activity, string permission)
    {
        if (HasPermission(activity, permission))
        {
            return;
        }

        if (IsSpecialPermission(permission))
        {
            OpenSpecialPermissionSettings(activity, permission);
            return;
        }

        if (ActivityCompat.ShouldShowRequestPermissionRationale(activity, permission))
        {
            ActivityCompat.RequestPermissions(activity, [permission], REQUEST_PERMISSIONS);
        }
        else
        {
            OpenAppSettings(activity);
        }
    }

    public static bool HasOverlayPermission(Context context)
    {
        // Same version rule as MustCheckPermission: versions below ApiAndroid6 count as granted
        // without asking the system.
        return (int)Build.VERSION.SdkInt < AndroidConstants.ApiAndroid6 || Settings.CanDrawOverlays(context);
    }

    public static void CheckDoNotDisturb(Activity activity)
    {
        // Opens the Do Not Disturb access screen only when access is missing; the result returns
        // under REQUEST_SPECIAL_PERMISSION.
        if (!HasDoNotDisturbPermission(activity))
        {
            var intent = new Intent(Settings.ActionNotificationPolicyAccessSettings);
            activity.StartActivityForResult(intent, REQUEST_SPECIAL_PERMISSION);
        }
    }

    public static bool HasDoNotDisturbPermission(Context context)
    {
        // A missing NotificationManager counts as access not granted.
        return (context.GetSystemService(Context.NotificationService) as NotificationManager)?.IsNotificationPolicyAccessGranted
            ?? false;
    }

    public static void RequestCallCheckerPermissionIfNeedIt(Activity activity, Context context)
    {
        // The check uses context while activity launches the screen. NewTask starts the
        // accessibility settings as a new task.
        if (!IsAccessibilityServiceEnabled(context))
        {
            var intent = new Intent(Settings.ActionAccessibilitySettings);
            intent.AddFlags(ActivityFlags.NewTask);
            activity.StartActivity(intent);
        }
    }

    public static bool IsAccessibilityServiceEnabled(Context context)
    {
        // Android stores enabled services as a colon-separated list of package/class entries, for
        // example "a.b/a.b.X:c.d/c.d.Y". The app's entry is built in the same form and compared
        // whole, ignoring case.
        var serviceName = $"{context.PackageName}/com.lornevex.firebrigadesms.CallAccessibilityService";
        var enabledServices = Settings.Secure.GetString(context.ContentResolver, "enabled_accessibility_services");

        // A null or empty setting means no accessibility service is enabled.
        if (string.IsNullOrEmpty(enabledServices))
        {
            return false;
        }

        return enabledServices
            .Split(':')
            .Any(service => service.Equals(serviceName, StringComparison.OrdinalIgnoreCase));
    }

    // Checks if the notification listener service is enabled
    private static bool IsNotificationListenerEnabled(Context context)
    {
        var enabledListeners = Settings.Secure.GetString(context.ContentResolver, "enabled_notification_listeners");
        var packageName = context.PackageName;
        // Without a package name there is nothing to look for, so the listener counts as disabled.
        if (packageName == null)
        {
            return false;
        }

        // A null setting gives false through the null-conditional fallback.
        return enabledListeners?.Contains(packageName)
            ?? false;
    }

    public static bool HasFullScreenIntentPermission(Context context)
    {
        if ((int)Build.VERSION.SdkInt < AndroidConstants.ApiAndroid14)
            return true; // NOTE: Android versions < 14 don't need this permission

        // A missing NotificationManager counts as not allowed.
        var nm = context.GetSystemService(Context.NotificationService) as NotificationManager;
        return nm?.CanUseFullScreenIntent() ?? false;
    }

    private static void OpenSpecialPermissionSettings(Activity activity, string permission)
    {
        // Maps each special permission to the settings screen where it is granted. The
        // full-screen-intent and background-location screens are scoped to this package through a
        // "package:" URI. Any other permission gets no intent, and the method returns quietly.
        Intent? intent = permission switch
        {
            Permission.SystemAlertWindow => new Intent(Settings.ActionManageOverlayPermission),
            Permission.AccessNotificationPolicy => new Intent(Settings.ActionNotificationPolicyAccessSettings),
            Permission.UseFullScreenIntent => new Intent(Settings.ActionManageAppUseFullScreenIntent)
                .SetData(Android.Net.Uri.Parse($"package:{activity.PackageName}")),
            Permission.ManageExternalStorage => new Intent(Settings.ActionManageAppAllFilesAccessPermission),
            Permission.BindNotificationListenerService => new Intent(Settings.ActionNotificationListenerSettings),
            Permission.AccessBackgroundLocation => new Intent(Settings.ActionApplicationDetailsSettings)
                .SetData(Android.Net.Uri.Parse($"package:{activity.PackageName}")),
            _ => null
        };

        if (intent == null)
        {
            return;
        }

        var pm = activity.PackageManager;
        if (pm == null)
        {
            return;
        }

        // ResolveActivity skips devices that lack the screen; starting an intent nothing handles
        // would throw ActivityNotFoundException.
        if (intent.ResolveActivity(pm) != null)
        {
            activity.StartActivityForResult(intent, REQUEST_SPECIAL_PERMISSION);
        }
    }

    private static bool IsSpecialPermission(string permission)
    {
        // Each permission listed here has a matching screen in OpenSpecialPermissionSettings. A
        // permission added here without one there would be neither requested nor opened.
        return permission switch
        {
            Permission.SystemAlertWindow or
            Permission.AccessNotificationPolicy or
            Permission.UseFullScreenIntent or
            Permission.ManageExternalStorage or
            Permission.BindNotificationListenerService or
            Permission.AccessBackgroundLocation => true,
            _ => false
        };
    }

    private static bool ShouldCheckPermission(string permission)
    {
        // Drops permissions that do not exist or do not apply on the running OS version, so they
        // are never reported missing. For example, WriteExternalStorage is checked only below
        // ApiAndroid10 and PostNotifications only from ApiAndroid13. Anything not listed is always
        // checked.
        return permission switch
        {
            Permission.ActivityRecognition => (int)Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid10,
            Permission.PostNotifications => (int)Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid13,
            Permission.UseFullScreenIntent => (int)Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid14,
            Permission.ManageExternalStorage => (int)Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid11,
            Permission.WriteExternalStorage => (int)Build.VERSION.SdkInt < AndroidConstants.ApiAndroid10,
            Permission.AccessNotificationPolicy => (int)Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid6,
            Permission.AccessBackgroundLocation => (int)Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid10,
            _ => true
        };
    }

    private static void OpenAppSettings(Activity activity)
    {
        // Uses plain StartActivity, so no result code returns when the user leaves the details
        // page.
        var intent = new Intent(Settings.ActionApplicationDetailsSettings);
        intent.SetData(Android.Net.Uri.Parse($"package:{activity.PackageName}"));
        activity.StartActivity(intent);
    }

    public static bool HasNetworkAccessPermissions(Context context)
    {
        // Both network permissions must be held; the check stops at the first one missing.
        return HasPermission(context, Permission.Internet) &&
               HasPermission(context, Permission.AccessNetworkState);
    }

    public static bool HasLocationPermissions(Context context)
    {
        if (!HasPermission(context, Permission.AccessFineLocation))
        {
            return false;
        }

        // On ApiAndroid10 and later, fine location alone is not enough; background location must
        // also be held.
        if ((int)Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid10) // Android 10+
        {
            return HasPermission(context, Permission.AccessBackgroundLocation);
        }

        return true;
    }

    public static void RequestLocationPermissions(Activity activity)
    {
        // Asks one step at a time: fine location first, then background location only on a later
        // call, once fine location is held.
        if (!HasPermission(activity, Permission.AccessFineLocation))
        {
            ActivityCompat.RequestPermissions(
                activity,
            [
                Permission.AccessFineLocation,
            ],
                REQUEST_PERMISSIONS);
        }
        else if ((int)Build.VERSION.SdkInt >= AndroidConstants.ApiAndroid10 &&
                    !HasPermission(activity, Permission.AccessBackgroundLocation))
        {
            RequestPermission(activity, Permission.AccessBackgroundLocation);
        }
    }
}
