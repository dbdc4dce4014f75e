using Firebrigade.Core.Enums;

namespace Firebrigade.Core.Events;

/// <summary>
/// Pairs an alert id with the reaction that SetAlertReactionEventHandler stores for it.
/// </summary>
public class SetAlertReactionEvent
{
    public long AlertId { get; }
    public AlertReaction Reaction { get; }

    public SetAlertReactionEvent(long alertId, AlertReaction reaction)
    {
        AlertId = alertId;
        Reaction = reaction;
    }
}
