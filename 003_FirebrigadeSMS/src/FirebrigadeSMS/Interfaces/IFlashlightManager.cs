/*
 * Declares a parameterless start and stop pair for flashing.
 */
namespace FirebrigadeSMS.Interfaces;

public interface IFlashlightManager
{
    void StartFlashing();
    void StopFlashing();
}
