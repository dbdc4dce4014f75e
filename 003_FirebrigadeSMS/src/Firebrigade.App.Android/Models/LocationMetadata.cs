using Android.Locations;

namespace FirebrigadeSMS.Models;

public record LocationMetadata
{
    public required Location Location { get; init; }
    public double DistanceBetween { get; init; }
}
