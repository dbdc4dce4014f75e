/*
 * Record of four init-only double metrics; instances compare by value, not reference.
 */
namespace FirebrigadeSMS.Models;

public record AppResourceStats
{
    public double BatteryUsagePerHour { get; init; }
    public double GbTransmittedPerHour { get; init; }
    public double GbRecievedPerHour { get; init; }
    public double RamUsedMb { get; init; }
}
