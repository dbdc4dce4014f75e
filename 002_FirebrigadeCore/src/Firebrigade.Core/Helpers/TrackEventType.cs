/*
 * Holds string constants that name event types for tracking.
 */
namespace Firebrigade.Core.Helpers;

public static class TrackEventType
{
    public const string AppMetadata = "AppMetadata";
}
