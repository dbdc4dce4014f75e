using Firebrigade.Core.Enums;
using Firebrigade.Core.Models;

namespace Firebrigade.Core.Interfaces;

public interface IAlarmsStore
{
    #region Sync

    /// <summary>
    /// Deletes an alarm record.
    /// </summary>
    /// <param name="record">The alarm record to delete.</param>
    void Delete(AlarmRecord record);

    /// <summary>
    /// Deletes all alarm records.
    /// </summary>
    void DeleteAll();

    /// <summary>
    /// Retrieves alarm records, optionally limited by count.
    /// </summary>
    /// <param name="limit">The maximum number of records to retrieve. Default is -1 (unlimited).</param>
    /// <returns>A list of alarm records.</returns>
    List<AlarmRecord> Get(long limit = -1);

    /// <summary>
    /// Sets (upserts) an alarm record.
    /// </summary>
    /// <param name="alarm">The alarm record to save.</param>
    /// <returns>The ID of the saved record.</returns>
    long Set(AlarmRecord alarm);

    /// <summary>
    /// Retrieves an alarm record by its ID.
    /// </summary>
    /// <param name="id">The ID of the record.</param>
    /// <returns>The alarm record, or null if not found.</returns>
    AlarmRecord? GetById(long id);

    /// <summary>
    /// Sets the reaction for an alarm.
    /// </summary>
    /// <param name="alertId">The ID of the alarm.</param>
    /// <param name="reaction">The reaction to set.</param>
    void SetAlertReaction(long alertId, AlertReaction reaction);

    /// <summary>
    /// Retrieves statistics about alert reactions.
    /// </summary>
    /// <returns>Alert reaction statistics.</returns>
    AlertReactionStatistic GetReactionStatistic();

    #endregion Sync

    #region Async

    /// <summary>
    /// Asynchronously deletes an alarm record.
    /// </summary>
    /// <param name="record">The alarm record to delete.</param>
    Task DeleteAsync(AlarmRecord record);

    /// <summary>
    /// Asynchronously deletes all alarm records.
    /// </summary>
    Task DeleteAllAsync();

    /// <summary>
    /// Asynchronously retrieves alarm records.
    /// </summary>
    /// <param name="limit">The maximum number of records to retrieve. Default is -1 (unlimited).</param>
    /// <returns>A list of alarm records.</returns>
    Task<List<AlarmRecord>> GetAsync(long limit = -1);

    /// <summary>
    /// Asynchronously sets (upserts) an alarm record.
    /// </summary>
    /// <param name="alarm">The alarm record to save.</param>
    /// <returns>The ID of the saved record.</returns>
    Task<long> SetAsync(AlarmRecord alarm);

    /// <summary>
    /// Asynchronously retrieves an alarm record by its ID.
    /// </summary>
    /// <param name="id">The ID of the record.</param>
    /// <returns>The alarm record, or null if not found.</returns>
    Task<AlarmRecord?> GetByIdAsync(long id);

    /// <summary>
    /// Asynchronously sets the reaction for an alarm.
    /// </summary>
    /// <param name="alertId">The ID of the alarm.</param>
    /// <param name="reaction">The reaction to set.</param>
    Task SetAlertReactionAsync(long alertId, AlertReaction reaction);

    /// <summary>
    /// Asynchronously sets the reaction time for an alarm.
    /// </summary>
    /// <param name="alertId">The ID of the alarm.</param>
    Task SetAlertReactionTimeAsync(long alertId);

    /// <summary>
    /// Asynchronously sets the time when a user reached the station.
    /// </summary>
    /// <param name="alertId">The ID of the alarm.</param>
    Task SetReachedStationTimeAsync(long alertId);

    /// <summary>
    /// Asynchronously retrieves statistics about alert reactions.
    /// </summary>
    /// <returns>Alert reaction statistics.</returns>
    Task<AlertReactionStatistic> GetReactionStatisticAsync();

    #endregion Async
}
