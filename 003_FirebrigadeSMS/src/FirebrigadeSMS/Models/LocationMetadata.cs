/*
 * Coordinates are formatted with five decimals in invariant culture. A negative DistanceBetween
 * means no distance, so both distance properties are null; 1234.6 gives "1235 m".
 */
using Android.Locations;

namespace FirebrigadeSMS.Models;

public record LocationMetadata
{
    public required Location Location { get; init; }
    public double DistanceBetween { get; init; }
    public string CurrentLocation => FormattableString.Invariant($"{Location.Latitude:0.00000}, {Location.Longitude:0.00000}");
    public string? CurrentDistanceFromStation => CurrentDistanceNumber is { } distance ? $"{distance:0} m" : null;
    public double? CurrentDistanceNumber => DistanceBetween < 0 ? null : DistanceBetween;
}
