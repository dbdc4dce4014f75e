/*
 * There are three reaction values; the last three names are aliases of the first three.
 */
namespace Firebrigade.Core.Enums;

public enum AlertReaction
{
    None,
    Positive,
    Negative,
    Unknown = None,
    ResponsePositive = Positive,
    ResponseNegative = Negative,
}
