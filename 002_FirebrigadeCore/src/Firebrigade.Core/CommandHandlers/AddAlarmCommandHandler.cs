/*
 * Turns an incoming alarm, made of a phone number and a message, into a stored AlarmRecord. Blank
 * fields get placeholder text first. The record is then tagged with the first incident category
 * whose key text appears in the message. Any failure is reported to analytics and rethrown, so the
 * caller still sees it.
 */
using Firebrigade.Core.Commands;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;

namespace Firebrigade.Core.CommandHandlers;

public class AddAlarmCommandHandler
{
    private readonly IAlarmsStore _alarmStore;
    private readonly IIncidentCategoryStore _categoryStore;
    private readonly IAnalytics _analytics;

    public AddAlarmCommandHandler(IAlarmsStore alarmStore, IIncidentCategoryStore categoryStore, IAnalytics analytics)
    {
        _alarmStore = alarmStore;
        _categoryStore = categoryStore;
        _analytics = analytics;
    }

    public async Task<long> Handle(AddAlarmCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var phoneNumber = string.IsNullOrWhiteSpace(request.PhoneNumber)
                ? "UNKNOWN"
                : request.PhoneNumber.Trim();

            var message = string.IsNullOrWhiteSpace(request.Message)
                ? "NO MESSAGE"
                : request.Message.Trim();

            var alarmRecord = new AlarmRecord {
                Contact = phoneNumber,
                Message = message,
                Date = DateTimeOffset.Now
            };

            // The match is a case-insensitive substring test over every category, in the order the
            // store returns them, and the first hit wins. For example, the message "FIRE at depot"
            // matches a category keyed "fire". If nothing matches, the color and category fields
            // keep their defaults.
            var incidentCategory = (await _categoryStore.GetAllAsync())
                .FirstOrDefault(c => message.Contains(c.KeyFiletr, StringComparison.InvariantCultureIgnoreCase));

            if (incidentCategory != null)
            {
                alarmRecord.Color = incidentCategory.Color;
                alarmRecord.CategoryName = incidentCategory.Name;
                alarmRecord.CategoryKey = incidentCategory.KeyFiletr;
            }

            // Returns the id of the saved record as given by the store's upsert.
            return await _alarmStore.SetAsync(alarmRecord);
        }
        catch (Exception ex)
        {
            // Rethrowing with a bare throw keeps the original stack trace for the caller.
            _analytics.TrackException(ex, "StoreAlarmCommand failed");
            throw;
        }
    }
}
