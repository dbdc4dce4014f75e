/*
 * Hands out an HttpClient through GetClient; whether it is shared or new is up to the
 * implementation.
 */
using System.Net.Http;

namespace Firebrigade.Core.Interfaces;

public interface IPapertrailHttpClientFactory
{
    HttpClient GetClient();
}
