/*
 * Serializes one log entry to JSON and posts it to a fixed collector URL through a client from the
 * injected factory, returning whether the status was a success code. An HttpRequestException, or a
 * TaskCanceledException while the caller's token is not cancelled, gives false; a cancellation the
 * caller requested, and any other exception, propagates to the caller.
 */
using System.Text;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Newtonsoft.Json;

namespace Firebrigade.Core.Implementations;

[AutoInjectable<ILogStreamContext>]
public class LogStreamContext : ILogStreamContext
{
    private const string CollectorUrl = "https://logs.example/v1/log";
    private readonly IPapertrailHttpClientFactory _clientFactory;

    public LogStreamContext(IPapertrailHttpClientFactory clientFactory)
    {
        _clientFactory = clientFactory;
    }

    public async Task<bool> TrySendAsync(LogEntry log, CancellationToken cancellationToken = default)
    {
        try
        {
            using var content = new StringContent(JsonConvert.SerializeObject(log), Encoding.UTF8, "application/json");
            using var response = await _clientFactory.GetClient().PostAsync(CollectorUrl, content, cancellationToken);
            return response.IsSuccessStatusCode;
        }
        catch (HttpRequestException)
        {
            return false;
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // The client's own timeout: not sent.
            return false;
        }
    }
}
