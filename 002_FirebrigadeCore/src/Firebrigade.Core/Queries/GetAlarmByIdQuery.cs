/*
 * Carries the numeric id of the alarm record that the handler looks up.
 */
namespace Firebrigade.Core.Queries;

public class GetAlarmByIdQuery
{
    public long Id { get; }

    public GetAlarmByIdQuery(long id)
    {
        Id = id;
    }
}
