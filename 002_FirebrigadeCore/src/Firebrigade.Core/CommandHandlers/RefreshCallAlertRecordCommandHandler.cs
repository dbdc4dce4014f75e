/*
 * Merges one alarm record into another. Both are loaded by id; the date, reaction, reaction date
 * and station-arrival date are copied from the call record onto the other record. That record is
 * saved and the call record is then deleted.
 */
using Firebrigade.Core.Commands;
using Firebrigade.Core.Interfaces;

namespace Firebrigade.Core.CommandHandlers;

public class RefreshCallAlertRecordCommandHandler
{
    private readonly IAnalytics _analytics;
    private readonly IAlarmsStore _alarmsStore;

    public RefreshCallAlertRecordCommandHandler(IAnalytics analytics, IAlarmsStore alarmsStore)
    {
        _analytics = analytics;
        _alarmsStore = alarmsStore;
    }

    public async Task Handle(RefreshCallAlertRecordCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var callAlert = await _alarmsStore.GetByIdAsync(request.CallAlertId);
            var realAlert = await _alarmsStore.GetByIdAsync(request.RealAlertId);

            // A missing record on either side ends the call quietly, with no change and no
            // exception.
            if (callAlert == null || realAlert == null)
                return;

            realAlert.Date = callAlert.Date;
            realAlert.ReactionDate = callAlert.ReactionDate;
            realAlert.Reaction = callAlert.Reaction;
            realAlert.ReachedStationDate = callAlert.ReachedStationDate;

            // Saving comes before deleting, so if the save throws, the call record and its timing
            // data still exist.
            await _alarmsStore.SetAsync(realAlert);
            await _alarmsStore.DeleteAsync(callAlert);
        }
        catch (Exception ex)
        {
            _analytics.TrackException(ex);
            throw;
        }
    }
}
