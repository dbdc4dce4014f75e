/*
 * Declares three read-write boolean flags and a Reset method.
 */
namespace FirebrigadeSMS.Interfaces;

public interface IAlertStateManager
{
    bool IsOn { get; set; }
    bool IsClosed { get; set; }
    bool IsAlertDialogOpen { get; set; }
    void Reset();
}
