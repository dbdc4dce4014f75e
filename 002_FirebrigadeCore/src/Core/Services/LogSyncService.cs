/*
 * Sends stored log entries to the sender in batches of up to 100, registered as a singleton. After
 * each batch it deletes the entries the sender reports as dispatched. It stops when the store has
 * no entries left, when a batch dispatches nothing, when the time budget passes, or when
 * cancellation is requested.
 */
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Core.Services
{
    [AutoInjectable<ILogSyncService>(Lifetime = ServiceLifetime.Singleton)]
    public class LogSyncService : ILogSyncService
    {
        private readonly ILogsStore _logStore;
        private readonly IPapertrailLogSender _logSender;
        private const int MaxBatchSize = 100;

        public LogSyncService(ILogsStore logStore, IPapertrailLogSender logSender)
        {
            _logStore = logStore;
            _logSender = logSender;
        }

        public async Task DispatchLogsAsync(
            CancellationToken cancellationToken,
            TimeSpan? maxDuration = null)
        {
            var startTime = DateTimeOffset.UtcNow;
            // With no maxDuration given, the budget is four minutes.
            var timeout = maxDuration ?? TimeSpan.FromMinutes(4);

            while (!cancellationToken.IsCancellationRequested)
            {
                // The budget is only checked between batches, so a batch that is already running
                // can finish past it.
                if (DateTimeOffset.UtcNow - startTime > timeout)
                    break;

                // Only cancellation from this method's own token is swallowed. Any other exception
                // escapes to the caller.
                try
                {
                    var logs = await _logStore.GetUndispatchedLogsAsync(MaxBatchSize);

                    if (!logs.Any())
                        break;

                    var dispatchedIds = await _logSender.SendLogsBatchAsync(logs, cancellationToken);

                    foreach (var id in dispatchedIds)
                        await _logStore.DeleteByIdAsync(id);

                    // If nothing was sent, the next fetch would return the same entries again, so
                    // the loop stops instead of spinning.
                    if (dispatchedIds.Count == 0)
                        break;

                    // Pauses 200 ms between batches. If cancellation arrives during the pause, the
                    // delay throws and the catch below ends the loop.
                    await Task.Delay(200, cancellationToken);
                }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
            }
        }
    }
}
