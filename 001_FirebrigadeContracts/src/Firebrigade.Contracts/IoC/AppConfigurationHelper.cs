/*
 * Scans assembly types and registers each concrete class carrying an IAutoInjectable attribute,
 * mapping the attribute's service type to that class with the attribute's lifetime. Both overloads
 * run the same loop and differ only in which assemblies they search.
 */
using System.Reflection;
using Firebrigade.Contracts.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Contracts.IoC;
public static class AppConfigurationHelper
{
    public static IServiceCollection AddAutoInjectableTypes(
        this IServiceCollection services
    ) {
        ArgumentNullException.ThrowIfNull(services);

        var types = AppDomain.CurrentDomain
            .GetAssemblies()
            .SelectMany(a => a.GetTypes()).ToList();

        foreach (var type in types)
        {
            // Interfaces, structs and abstract classes are skipped, so only classes that can be
            // instantiated are registered.
            if (!type.IsClass || type.IsAbstract) continue;

            // Only the first matching attribute is used; a type without one is not registered.
            var attribute = type.GetCustomAttributes()
                                .OfType<IAutoInjectable>()
                                .FirstOrDefault();

            if (attribute != null)
            {
                // Descriptors are appended, so calling this twice registers each class twice.
                services.Add(new ServiceDescriptor(
                    attribute.ServiceType,
                    type,
                    attribute.Lifetime));
            }
        }

        // Returns the same collection so calls can be chained.
        return services;
    }

    public static IServiceCollection AddAutoInjectableTypes(
        this IServiceCollection services,
        params Assembly[] assemblies
    ) {
        ArgumentNullException.ThrowIfNull(services);

        // An empty array, e.g. new Assembly[0], searches every assembly loaded in the current
        // domain, as the parameterless overload does.
        var searchAssemblies = assemblies.Length > 0
            ? assemblies
            : AppDomain.CurrentDomain.GetAssemblies();

        var types = searchAssemblies
            .SelectMany(a => a.GetTypes()).ToList();

        foreach (var type in types)
        {
            if (!type.IsClass || type.IsAbstract) continue;

            var attribute = type.GetCustomAttributes()
                                .OfType<IAutoInjectable>()
                                .FirstOrDefault();

            if (attribute != null)
            {
                services.Add(new ServiceDescriptor(
                    attribute.ServiceType,
                    type,
                    attribute.Lifetime));
            }
        }

        return services;
    }
}
