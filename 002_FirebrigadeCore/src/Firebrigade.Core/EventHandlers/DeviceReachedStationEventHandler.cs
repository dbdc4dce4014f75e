/*
 * Handles a station-arrival event by having the alarm store record the arrival time for the given
 * alert. After that it publishes an info entry with the alert id. Failures are tracked with the
 * alert id and rethrown.
 */
using Firebrigade.Core.Events;
using Firebrigade.Core.Interfaces;

namespace Firebrigade.Core.EventHandlers;

public class DeviceReachedStationEventHandler
{
    private readonly IAnalytics _analytics;
    private readonly IAlarmsStore _alarmsStore;

    public DeviceReachedStationEventHandler(IAnalytics analytics, IAlarmsStore alarmsStore)
    {
        _analytics = analytics;
        _alarmsStore = alarmsStore;
    }

    public async Task Handle(DeviceReachedStationEvent notification, CancellationToken cancellationToken)
    {
        try
        {
            await _alarmsStore.SetReachedStationTimeAsync(notification.AlertId);
            // This only runs after the store call succeeds, so the entry confirms that the data
            // was saved.
            _analytics.PublishInfo("alarm.station.reached", new { alertId = notification.AlertId });
        }
        catch (Exception ex)
        {
            _analytics.TrackException(ex, $"Failed to save station arrival for alert {notification.AlertId}.");
            throw;
        }
    }
}
