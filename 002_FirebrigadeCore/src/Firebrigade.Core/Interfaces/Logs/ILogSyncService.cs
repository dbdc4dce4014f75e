/*
 * Dispatches stored logs under a cancellation token, with an optional maxDuration time span.
 */
namespace Firebrigade.Core.Interfaces;

public interface ILogSyncService
{
    Task DispatchLogsAsync(CancellationToken cancellationToken, TimeSpan? maxDuration = null);
}
