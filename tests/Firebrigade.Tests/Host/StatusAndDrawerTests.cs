using Android.App;
using AndroidStandIn;
using FirebrigadeSMS.App.Android;
using Drawable = FirebrigadeSMS.App.Android.Resource.Drawable;

namespace Firebrigade.Tests.InHost;

// Issue 14: the status notification follows the app's state, the wake-up and boot receivers restart its service, the drawer items.
public class StatusAndDrawerTests : HostTest
{
    /// <summary>
    /// Base text of the waiting notification; each problem state appends two spaces and a hint to
    /// it.
    /// </summary>
    const string Status = "notification 72: Hasiči SMS | Aplikace čeká na poplachovou SMS.";

    /// <summary>
    /// Returns the output of the final confirmation, where the first test expects the
    /// missing-permission hint.
    /// </summary>
    List<string> Onboard()
    {
        Start();
        return Run("type et_unit_name JSDH", "type et_client_email velitel@example.cz", "tap b_ok", "dialog positive", "dialog positive");
    }

    static int Icon() => Phone.Service<NotificationManager>().Active[72].Icon;

    [Fact]
    public void StatusNotificationFollowsPermissionsSilentAndCustomModeAndOpensMainScreen()
    {
        Line(Onboard(), Status + "  Chybí některá oprávnění, poplach nemusí fungovat.");
        Assert.Equal(Status, Line(Run("tap tv_some_perm_not_granted"), "notification 72"));
        lock (Phone.GrantedPermissions) Phone.GrantedPermissions.Remove(Android.Manifest.Permission.ReceiveSms);
        // The tab tap only serves as a trigger for the app to re-check permissions and repost the
        // notification.
        Line(Run("tap ll_tab_2"), Status + "  Chybí některá oprávnění");
        Assert.Equal(Drawable.pager_ic_waiting_32dp, Icon());
        Run("tap tv_some_perm_not_granted");
        // With the notification listener entry removed, the optional-permission hint and the
        // problem icon are expected. Tapping the hint then drops the text but switches the icon to
        // the vibration variant.
        Phone.SecureSettings.Remove("enabled_notification_listeners");
        Line(Run("tap ll_tab_2"), Status + "  Chybí volitelné oprávnění.");
        Assert.Equal(Drawable.pager_ic_waiting_problem_32dp, Icon());
        Assert.Equal(Status, Line(Run("tap tv_some_perm_not_granted"), "notification 72"));
        Assert.Equal(Drawable.pager_ic_waiting_vibration_32dp, Icon());

        Run("tap ll_tab_3", "tap b_alert_section_general_settings/header_container");
        Line(Run("check cb_silent_mode_enabled on"), Status + "  Tichý režim je zapnutý.");
        Assert.Equal(Drawable.pager_ic_waiting_silent_32dp, Icon());
        Assert.Equal(Status, Line(Run("check cb_silent_mode_enabled off"), "notification 72"));
        Line(Run("check cb_settings_custom_alarm_mode on"), Status + "  Vlastní režim poplachu je zapnutý.");
        // In custom mode, vibration off gives the notification icon. Turning sound off as well
        // leaves neither, and the silent icon returns.
        Run("check cb_vibration_enabled off");
        Assert.Equal(Drawable.pager_ic_waiting_notification_32dp, Icon());
        Assert.Equal(Status, Line(Run("check cb_sound_enabled off"), "notification 72"));
        Assert.Equal(Drawable.pager_ic_waiting_silent_32dp, Icon());

        Line(Run("menu nav_terms_of_use"), "activity: TermsOfUseActivity");
        Line(Run("tap-notification 72"), "activity: MainActivity");
    }

    [Fact]
    public void StoppedServiceWakesUpInFiveMinutesAndWakeUpAndBootRestartIt()
    {
        Onboard();
        // Right after onboarding the wake-up alarm is due in 1199 s. After a wake-up it is
        // rescheduled at 1200 s.
        Line(Run("device"), "device: alarm in 1199s firebrigade.ALARM_WAKEUP");
        // Stopping the service removes notification 72 and brings the wake-up alarm forward to 300
        // s.
        Phone.StopService(typeof(ForegroundNotificationService));
        NoLine(Run("notifications"), "notification 72");
        Line(Run("device"), "device: alarm in 300s firebrigade.ALARM_WAKEUP");

        // Waiting 300 s fires that alarm, whose wake-up restarts the service and reposts the
        // status.
        Line(Run("wait 300"), Status);
        Assert.Equal("device: alarm in 1200s firebrigade.ALARM_WAKEUP", Line(Run("device"), "device: alarm"));

        Phone.StopService(typeof(ForegroundNotificationService));
        // The second stop checks the boot receiver path rather than the alarm.
        Line(Run("broadcast android.intent.action.BOOT_COMPLETED"), Status);
    }

    [Fact]
    public void DrawerItemsAndTheAlternativeReceiverDoWhatTheySay()
    {
        Onboard();
        Line(Run("tap toolbar", "screen"), "nav_view NavigationView");
        Line(Run("menu nav_send_email_dev"), "email: developers@support-mail.example | Hasiči SMS – hlášení");
        Line(Run("menu nav_test_info"), "browser: https://docs.google.com/document/");
        Line(Run("tap b_buy_coffee"), "browser: https://donations.example/");
        Line(Run("menu nav_terms_of_use", "tap button_download_terms"), "browser: https://terms.example/terms-of-use-cs.pdf");
        // With no browser installed, both the terms download and the test-info item show the same
        // toast instead of opening a link.
        Phone.BrowserInstalled = false;
        Line(Run("tap button_download_terms"), "toast: Není k dispozici žádný prohlížeč.");
        Line(Run("tap button_close_terms"), "activity: MainActivity");
        Line(Run("menu nav_test_info"), "toast: Není k dispozici žádný prohlížeč.");

        Line(Run("menu nav_incident_categories", "screen"), "toolbar Toolbar \"Kategorie událostí\"");
        Line(Run("tap toolbar", "screen"), "toolbar Toolbar \"Výjezdy\"");
        // After nav_exit the device is on the home screen. The broadcast therefore shows the
        // alternative receiver posting notification 1001 and opening AlertActivity with no
        // activity open.
        Line(Run("menu nav_exit"), "activity: home");
        var alert = Run("broadcast AlternativeAlarmReceiver --es phone +420731000111 --es message VYJEZD PRO JSDH --el AlertRecordId 1");
        Line(alert, "notification 1001: Poplach | VYJEZD PRO JSDH");
        Line(alert, "activity: AlertActivity");

        // After a restart in English, the terms screen offers only the close button.
        Host.Start(false, "en-US");
        var english = Run("menu nav_terms_of_use", "screen");
        Line(english, "button_close_terms");
        NoLine(english, "button_download_terms");
    }
}
