/*
 * Reports the app's memory use and, since this singleton was created, its battery drain and
 * network traffic per hour. Baselines for time, traffic and battery level are captured once at
 * construction. Each GetAppResourceStats call divides the change since then by the elapsed hours.
 */
using Android.Content;
using Android.Net;
using Android.OS;
using Firebrigade.Contracts.Attributes;
using FirebrigadeSMS.Interfaces;
using FirebrigadeSMS.Models;
using Microsoft.Extensions.DependencyInjection;

namespace FirebrigadeSMS.Services;

[AutoInjectable<IRuntimeMetricsProvider>(Lifetime = ServiceLifetime.Singleton)]
public class RuntimeMetricsProvider : IRuntimeMetricsProvider
{
    private const double BytesPerGb = 1024d * 1024d * 1024d;
    private readonly BatteryManager? _batteryManager;
    private readonly int _startBatteryLevel;
    private readonly DateTime _startTime = DateTime.UtcNow;
    private readonly long _startTxBytes = TrafficStats.GetUidTxBytes(Process.MyUid());
    private readonly long _startRxBytes = TrafficStats.GetUidRxBytes(Process.MyUid());

    public RuntimeMetricsProvider(Context context)
    {
        _batteryManager = context.GetSystemService(Context.BatteryService) as BatteryManager;
        _startBatteryLevel = GetBatteryLevel();
    }

    public AppResourceStats GetAppResourceStats()
    {
        using var process = System.Diagnostics.Process.GetCurrentProcess();
        // The hours > 0 tests below give 0 instead of an infinite or NaN rate when no time has
        // passed.
        var hours = (DateTime.UtcNow - _startTime).TotalHours;
        // Example: 80 % at start and 77 % after 1.5 hours gives (80 − 77) / 1.5 = 2 percent per
        // hour.
        return new AppResourceStats
        {
            RamUsedMb = Math.Round(process.WorkingSet64 / 1024d / 1024d, 1),
            BatteryUsagePerHour = hours > 0 ? Math.Round((_startBatteryLevel - GetBatteryLevel()) / hours, 2) : 0,
            GbTransmittedPerHour = hours > 0 ? Math.Round((TrafficStats.GetUidTxBytes(Process.MyUid()) - _startTxBytes) / BytesPerGb / hours, 6) : 0,
            GbRecievedPerHour = hours > 0 ? Math.Round((TrafficStats.GetUidRxBytes(Process.MyUid()) - _startRxBytes) / BytesPerGb / hours, 6) : 0
        };
    }

    public string GetBatteryUsage() => $"{GetBatteryLevel()} %";

    /// <summary>
    /// Capacity is the remaining charge as a whole percentage; −1 is returned when there is no
    /// battery manager.
    /// </summary>
    private int GetBatteryLevel() => _batteryManager?.GetIntProperty((int)BatteryProperty.Capacity) ?? -1;
}
