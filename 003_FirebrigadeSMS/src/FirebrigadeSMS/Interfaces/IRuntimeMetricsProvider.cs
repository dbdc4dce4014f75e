/*
 * Declares returning an AppResourceStats record and battery usage as a string.
 */
using FirebrigadeSMS.Models;

namespace FirebrigadeSMS.Interfaces;

public interface IRuntimeMetricsProvider
{
    AppResourceStats GetAppResourceStats();

    string GetBatteryUsage();
}
