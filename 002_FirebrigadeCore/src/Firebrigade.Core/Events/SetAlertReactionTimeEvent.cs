namespace Firebrigade.Core.Events;

/// <summary>
/// Carries the id of the alert whose reaction time is to be recorded.
/// </summary>
public class SetAlertReactionTimeEvent
{
    public long AlertId { get; }
    public SetAlertReactionTimeEvent(long alertId)
    {
        AlertId = alertId;
    }
}
