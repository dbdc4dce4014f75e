/*
 * Hands every caller the same HttpClient, built once on Android's native message handler and kept
 * for the singleton's lifetime.
 */
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Android.Net;

namespace Firebrigade.Core.Implementations;

[AutoInjectable<IPapertrailHttpClientFactory>(Lifetime = ServiceLifetime.Singleton)]
public class PapertrailHttpClientFactory : IPapertrailHttpClientFactory
{
    private readonly HttpClient _client = new(new AndroidMessageHandler());

    public HttpClient GetClient() => _client;
}
