/*
 * Stores the user's reaction for an alert and publishes an info entry with the alert id and the
 * reaction converted to text.
 */
using Firebrigade.Core.Events;
using Firebrigade.Core.Interfaces;

namespace Firebrigade.Core.EventHandlers;

public class SetAlertReactionEventHandler
{
    private readonly IAnalytics _analytics;
    private readonly IAlarmsStore _alarmsStore;

    public SetAlertReactionEventHandler(IAnalytics analytics, IAlarmsStore alarmsStore)
    {
        _analytics = analytics;
        _alarmsStore = alarmsStore;
    }

    public async Task Handle(SetAlertReactionEvent notification, CancellationToken cancellationToken)
    {
        try
        {
            await _alarmsStore.SetAlertReactionAsync(notification.AlertId, notification.Reaction);
            _analytics.PublishInfo("alarm.reaction.saved", new { alertId = notification.AlertId, Reaction = notification.Reaction.ToString() });
        }
        catch (Exception ex)
        {
            // On failure no info entry is published; the exception is tracked with the alert id
            // and rethrown.
            _analytics.TrackException(ex, $"Failed to save reaction for alert {notification.AlertId}.");
            throw;
        }
    }
}
