/*
 * Looks up one alarm record by the id in a GetAlarmByIdQuery, reading it synchronously from the
 * alarm store and wrapping the result in an already completed task.
 */
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Firebrigade.Core.Queries;

namespace Firebrigade.Core.QueryHandlers;

public class GetAlarmByIdQueryHandler
{
    private readonly IAlarmsStore _alarmStore;
    private readonly IAnalytics _analytics;

    public GetAlarmByIdQueryHandler(IAlarmsStore alarmStore, IAnalytics analytics)
    {
        _alarmStore = alarmStore;
        _analytics = analytics;
    }

    public Task<AlarmRecord> Handle(GetAlarmByIdQuery request, CancellationToken cancellationToken)
    {
        try
        {
            return Task.FromResult(_alarmStore.GetById(request.Id));
        }
        catch (Exception ex)
        {
            // The exception is reported with the requested id for context and then rethrown with
            // its original stack trace; because Handle is not async, it reaches the caller
            // directly rather than as a faulted task.
            _analytics.TrackException(ex, $"GetAlarmById failed (id={request.Id})");
            throw;
        }
    }
}
