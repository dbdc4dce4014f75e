/*
 * Registers the core's Wolverine message handling in a dependency injection container. Wolverine's
 * automatic handler scanning is switched off, so only the command, event and query handler types
 * listed here get wired up. A new handler therefore needs its own IncludeType line. Handler code
 * loading defaults to Static mode, and the caller can override it and set where generated code is
 * written.
 */
using Firebrigade.Core.CommandHandlers;
using Firebrigade.Core.EventHandlers;
using Firebrigade.Core.QueryHandlers;
using JasperFx;
using JasperFx.CodeGeneration;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;
using Wolverine;

namespace Firebrigade.Core
{
    [SupportedOSPlatform("android28.0")]
    public static class ContainerSetup
    {
        public static void RegisterCoreServices(IServiceCollection services, TypeLoadMode? typeLoadMode = null, string? generatedCodeOutputPath = null)
        {
            // Sets the remembered assembly only when nothing has set it yet, so a value chosen
            // earlier by the host is kept.
            if (JasperFxOptions.RememberedApplicationAssembly == null)
            {
                JasperFxOptions.RememberedApplicationAssembly = typeof(ContainerSetup).Assembly;
            }

            // Wolverine for MediatR replacement
            services.AddWolverine(opts =>
            {
                opts.ApplicationAssembly = typeof(ContainerSetup).Assembly;
                // A null argument falls back to Static, which loads handler code that was
                // generated ahead of time.
                opts.CodeGeneration.TypeLoadMode = typeLoadMode ?? TypeLoadMode.Static;

                // A null, empty or whitespace path leaves Wolverine's default output location in
                // place.
                if (!string.IsNullOrWhiteSpace(generatedCodeOutputPath))
                {
                    opts.CodeGeneration.GeneratedCodeOutputPath = generatedCodeOutputPath;
                }

                // Command handlers, registered explicitly
                opts.Discovery.DisableConventionalDiscovery(true);
                // With conventional discovery disabled, any handler type left out of this list is
                // not registered.
                opts.Discovery.IncludeType<AddAlarmCommandHandler>();
                opts.Discovery.IncludeType<AddContactCommandHandler>();
                opts.Discovery.IncludeType<EditContactCommandHandler>();
                opts.Discovery.IncludeType<RefreshCallAlertRecordCommandHandler>();

                //Event handlers
                opts.Discovery.IncludeType<DeviceReachedStationEventHandler>();
                opts.Discovery.IncludeType<SetAlertReactionEventHandler>();
                opts.Discovery.IncludeType<SetAlertReactionTimeEventHandler>();

                //Query handlers
                opts.Discovery.IncludeType<GetAlarmByIdQueryHandler>();
                opts.Discovery.IncludeType<GetAlertReactionStatisticQueryHandler>();
                opts.Discovery.IncludeType<GetAllCallPhoneNumbersQueryHandler>();

            });
        }
    }
}
