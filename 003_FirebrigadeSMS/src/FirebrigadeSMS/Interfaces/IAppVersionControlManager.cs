/*
 * Declares a single asynchronous version check that returns no result.
 */
namespace FirebrigadeSMS.Interfaces;

public interface IAppVersionControlManager
{
    Task AppVersionCheckAsync();
}
