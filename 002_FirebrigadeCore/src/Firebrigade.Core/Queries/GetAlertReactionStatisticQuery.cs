/*
 * Holds no data; GetAlertReactionStatisticQueryHandler.Handle takes an instance as its request but
 * never reads it.
 */
namespace Firebrigade.Core.Queries;

public class GetAlertReactionStatisticQuery
{
    public GetAlertReactionStatisticQuery()
    {
    }
}
