/*
 * Holds three alert flags in one instance, shared app-wide as a singleton through the
 * AutoInjectable attribute; Reset sets all three back to false.
 */
using Firebrigade.Contracts.Attributes;
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace FirebrigadeSMS.Managers;

[AutoInjectable<IAlertStateManager>(Lifetime = ServiceLifetime.Singleton)]
public class AlertStateManager : IAlertStateManager
{
    public bool IsOn { get; set; }
    public bool IsClosed { get; set; }
    public bool IsAlertDialogOpen { get; set; }

    public void Reset()
    {
        IsOn = false;
        IsClosed = false;
        IsAlertDialogOpen = false;
    }
}
