/*
 * Marks a concrete class for automatic registration, taking the generic argument as its service
 * type and defaulting the lifetime to Scoped.
 */
using Firebrigade.Contracts.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace Firebrigade.Contracts.Attributes;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
public sealed class AutoInjectableAttribute<T> : Attribute, IAutoInjectable
{
    public AutoInjectableAttribute()
    {
        ServiceType = typeof(T);
    }

    public Type ServiceType { get; }
    /// <summary>
    /// Can be overridden where the attribute is applied, e.g. Lifetime = ServiceLifetime.Singleton.
    /// </summary>
    public ServiceLifetime Lifetime { get; set; } = ServiceLifetime.Scoped;
}
