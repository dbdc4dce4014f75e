/*
 * Declares start and stop pairs for two jobs, plus RestartAll.
 */
namespace FirebrigadeSMS.Interfaces;

public interface IBackgroundJobManager
{
    void StartLogDispatch();
    void StopLogDispatch();
    void StartVersionCheck();
    void StopVersionCheck();
    void RestartAll();
}
