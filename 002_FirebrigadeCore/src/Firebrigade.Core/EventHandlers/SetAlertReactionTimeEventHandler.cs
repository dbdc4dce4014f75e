/*
 * Has the alarm store record the reaction time for an alert, then publishes a fixed info message.
 * That message does not include the alert id.
 */
using Firebrigade.Core.Events;
using Firebrigade.Core.Interfaces;

namespace Firebrigade.Core.EventHandlers;

public class SetAlertReactionTimeEventHandler
{
    private readonly IAnalytics _analytics;
    private readonly IAlarmsStore _alarmsStore;

    public SetAlertReactionTimeEventHandler(IAnalytics analytics, IAlarmsStore alarmsStore)
    {
        _analytics = analytics;
        _alarmsStore = alarmsStore;
    }

    public async Task Handle(SetAlertReactionTimeEvent notification, CancellationToken cancellationToken)
    {
        try
        {
            await _alarmsStore.SetAlertReactionTimeAsync(notification.AlertId);
            _analytics.PublishInfo("User response time was recorded for alert.");
        }
        catch (Exception ex)
        {
            // The failure is tracked without a message or alert id and then rethrown to the
            // caller.
            _analytics.TrackException(ex);
            throw;
        }
    }
}
