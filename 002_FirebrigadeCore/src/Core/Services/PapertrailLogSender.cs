/*
 * Sends entries one at a time through the log stream and returns the ids the stream accepted, so
 * the caller deletes only those. Entries that fail are skipped, not retried.
 */
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;

namespace Firebrigade.Core.Services;

[AutoInjectable<IPapertrailLogSender>]
public class PapertrailLogSender : IPapertrailLogSender
{
    private readonly ILogStreamContext _stream;

    public PapertrailLogSender(ILogStreamContext stream)
    {
        _stream = stream;
    }

    public async Task<List<long>> SendLogsBatchAsync(
        IEnumerable<LogEntry> logs,
        CancellationToken cancellationToken = default)
    {
        var dispatched = new List<long>();

        foreach (var log in logs)
        {
            // If cancellation was requested, this throws before the next entry, and the ids
            // collected so far are not returned.
            cancellationToken.ThrowIfCancellationRequested();

            var success = await _stream.TrySendAsync(log, cancellationToken);
            if (success)
                dispatched.Add(log.Id);
        }

        return dispatched;
    }
}
