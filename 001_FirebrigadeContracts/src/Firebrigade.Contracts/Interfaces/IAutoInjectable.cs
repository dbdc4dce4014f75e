/*
 * Exposes the service type and lifetime without the attribute's generic argument, so scanners can
 * read them.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Contracts.Interfaces;

public interface IAutoInjectable
{
    Type ServiceType { get; }
    ServiceLifetime Lifetime { get; set; }
}
