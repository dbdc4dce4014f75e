using Firebrigade.Core.Models;

namespace Firebrigade.Core.Interfaces;

/// <summary>
/// Service interface for sending log entries to a remote logging endpoint.
/// </summary>
public interface IPapertrailLogSender
{
    /// <summary>
    /// Sends a batch of log entries to the remote logging endpoint.
    /// </summary>
    /// <param name="logs">The collection of log entries to send.</param>
    /// <param name="cancellationToken">Cancellation token for the operation.</param>
    /// <returns>List of successfully sent log entry IDs.</returns>
    Task<List<long>> SendLogsBatchAsync(IEnumerable<LogEntry> logs, CancellationToken cancellationToken = default);
}
