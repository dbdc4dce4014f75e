/*
 * Returns alarm reaction statistics from the alarm store, wrapped in an already completed task
 * because the store call is synchronous.
 */
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Firebrigade.Core.Queries;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Firebrigade.Core.QueryHandlers;

public class GetAlertReactionStatisticQueryHandler
{
    private readonly IAnalytics _analytics;
    private readonly IAlarmsStore _alarmsStore;

    public GetAlertReactionStatisticQueryHandler(IAnalytics analytics, IAlarmsStore alarmsStore)
    {
        _analytics = analytics;
        _alarmsStore = alarmsStore;
    }

    public Task<AlertReactionStatistic> Handle(GetAlertReactionStatisticQuery request, CancellationToken cancellationToken)
    {
        try
        {
            return Task.FromResult(_alarmsStore.GetReactionStatistic());
        }
        catch (Exception ex)
        {
            // Unlike the other two handlers, this one logs the failure and does not rethrow it.
            _analytics.TrackException(ex);
            // The caller gets a freshly constructed AlertReactionStatistic, so an error looks the
            // same as a default result.
            return Task.FromResult(new AlertReactionStatistic());
        }
    }
}
