using Firebrigade.Core.Models;

namespace Firebrigade.Core.Interfaces;

public interface ILogsStore
{
    #region Sync

    /// <summary>
    /// Adds a log entry to the store.
    /// </summary>
    /// <param name="log">The log entry to add.</param>
    void Add(LogEntry log);

    /// <summary>
    /// Deletes a log entry from the store.
    /// </summary>
    /// <param name="log">The log entry to delete.</param>
    void Delete(LogEntry log);

    /// <summary>
    /// Deletes a log entry by its ID.
    /// </summary>
    /// <param name="id">The ID of the log entry to delete.</param>
    void DeleteById(long id);

    /// <summary>
    /// Gets the number of logs that have not been dispatched yet.
    /// </summary>
    /// <returns>The count of undispatched logs.</returns>
    int GetUndispatchedCount();

    /// <summary>
    /// Gets a batch of logs that have not been dispatched yet.
    /// </summary>
    /// <param name="limit">The maximum number of logs to retrieve. Default is 100.</param>
    /// <returns>A list of log entries.</returns>
    List<LogEntry> GetUndispatchedLogs(int limit = 100);

    #endregion Sync

    #region Async

    /// <summary>
    /// Asynchronously adds a log entry to the store.
    /// </summary>
    /// <param name="log">The log entry to add.</param>
    Task AddAsync(LogEntry log);

    /// <summary>
    /// Asynchronously deletes a log entry from the store.
    /// </summary>
    /// <param name="log">The log entry to delete.</param>
    Task DeleteAsync(LogEntry log);

    /// <summary>
    /// Asynchronously deletes a log entry by its ID.
    /// </summary>
    /// <param name="id">The ID of the log entry to delete.</param>
    Task DeleteByIdAsync(long id);

    /// <summary>
    /// Asynchronously gets the number of logs that have not been dispatched yet.
    /// </summary>
    /// <returns>The count of undispatched logs.</returns>
    Task<int> GetUndispatchedCountAsync();

    /// <summary>
    /// Asynchronously gets a batch of logs that have not been dispatched yet.
    /// </summary>
    /// <param name="limit">The maximum number of logs to retrieve. Default is 100.</param>
    /// <returns>A list of log entries.</returns>
    Task<List<LogEntry>> GetUndispatchedLogsAsync(int limit = 100);

    #endregion Async
}
