/*
 * Carries the id of the alert whose station arrival is to be recorded.
 */
namespace Firebrigade.Core.Events;

public class DeviceReachedStationEvent
{
    public long AlertId { get; }
    public DeviceReachedStationEvent(long alertId)
    {
        AlertId = alertId;
    }
}
