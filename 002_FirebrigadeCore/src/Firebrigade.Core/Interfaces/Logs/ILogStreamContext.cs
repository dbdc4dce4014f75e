/*
 * Sends a single log entry and reports through its bool result whether it went out.
 */
using Firebrigade.Core.Models;

namespace Firebrigade.Core.Interfaces;

public interface ILogStreamContext
{
    Task<bool> TrySendAsync(LogEntry log, CancellationToken cancellationToken = default);
}
