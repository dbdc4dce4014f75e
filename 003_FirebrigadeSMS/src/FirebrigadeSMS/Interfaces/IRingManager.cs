/*
 * Declares a parameterless start and stop pair for ringing.
 */
namespace FirebrigadeSMS.Interfaces;

public interface IRingManager
{
    void StartRinging();
    void StopRinging();
}
