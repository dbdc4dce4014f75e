/*
 * Declares a parameterless start and stop pair for vibration.
 */
namespace FirebrigadeSMS.Interfaces;

public interface IVibrationManager
{
    void StartVibrating();

    void StopVibrating();
}
