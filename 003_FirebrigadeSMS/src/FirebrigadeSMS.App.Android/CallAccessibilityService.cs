/*
 * Accessibility service that watches window events from known dialer apps and gathers every text
 * on screen. Off the event thread, it checks whether any text matches a number marked for call
 * alerts. On a match it checks and stamps the last alert time under a static lock, logs the
 * caller, and asks the active alarm service to open the alert screen. Errors are reported to
 * analytics rather than thrown.
 */
using Android.AccessibilityServices;
using Android.Views.Accessibility;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Firebrigade.Core.Queries;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;
using Wolverine;

namespace FirebrigadeSMS.App.Android;

[Service(
    Name = "com.lornevex.firebrigadesms.CallAccessibilityService",
    Label = "Call Accessibility Service",
    Permission = "android.permission.BIND_ACCESSIBILITY_SERVICE",
    Exported = true
)]
[IntentFilter(new[] { "android.accessibilityservice.AccessibilityService" })]
[SupportedOSPlatform("android28.0")]
public class CallAccessibilityService : AccessibilityService
{
    private static readonly object CallAlertLock = new();

    protected override void OnServiceConnected()
    {
        base.OnServiceConnected();
        SetServiceInfo(new AccessibilityServiceInfo
        {
            EventTypes = EventTypes.WindowStateChanged | EventTypes.WindowContentChanged,
            PackageNames = AlarmHelper.KnownDialerPackages
        });
    }

    public override void OnAccessibilityEvent(AccessibilityEvent? e)
    {
        if (e?.Source == null || !AlarmHelper.KnownDialerPackages.Contains(e.PackageName))
            return;

        var texts = new List<string>();
        CollectTexts(e.Source, texts);
        // Node texts are read on the event thread, and the lookup then runs on the thread pool so
        // the callback returns at once. The task is not observed, so its errors are caught and
        // tracked inside it.
        _ = Task.Run(() => CheckIncomingCallAsync(texts));
    }

    public override void OnInterrupt()
    {
    }

    private static void CollectTexts(AccessibilityNodeInfo? node, List<string> texts)
    {
        if (node == null)
            return;

        if (!string.IsNullOrWhiteSpace(node.Text))
            texts.Add(node.Text);

        for (var i = 0; i < node.ChildCount; i++)
            CollectTexts(node.GetChild(i), texts);
    }

    private async Task CheckIncomingCallAsync(List<string> texts)
    {
        // Events can arrive before App has finished building the container, and awaiting this
        // makes ContainerScope non-null below.
        await App.InitializationTask;
        var serviceProvider = App.ContainerScope!.ServiceProvider;
        var analytics = serviceProvider.GetRequiredService<IAnalytics>();

        try
        {
            var preferenceStore = serviceProvider.GetRequiredService<IPreferenceStore>();
            var callNumbers = (await serviceProvider.GetRequiredService<IMessageBus>()
                .InvokeAsync<IEnumerable<PhoneNumber>>(new GetAllCallPhoneNumbersQuery())).ToList();

            var callerNumber = texts.FirstOrDefault(text => AlarmHelper.IsIncomingCallAlertNumber(callNumbers, text));
            if (callerNumber == null)
                return;

            // The check and the new timestamp happen under one static lock, so two concurrent
            // checks cannot both pass ShouldTriggerNewCallAlert before either stores its time.
            lock (CallAlertLock)
            {
                if (!AlarmHelper.ShouldTriggerNewCallAlert(preferenceStore))
                    return;
                preferenceStore.SetValue("PrefsLastCallAlertTime", DateTimeOffset.UtcNow.UtcTicks);
            }

            analytics.PublishInfo("Incoming call alert detected.", new { callerNumber });

            await serviceProvider.GetRequiredService<IActiveAlarmService>().TryToOpenAlertActivityWithRetryAsync(
                this, nameof(CallAccessibilityService), callerNumber, AlarmHelper.IncomingCallAlertMessage);
        }
        catch (Exception ex)
        {
            analytics.TrackException(ex, "Incoming call check failed.");
        }
    }
}
