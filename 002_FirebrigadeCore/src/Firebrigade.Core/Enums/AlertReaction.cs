namespace Firebrigade.Core.Enums;

public enum AlertReaction
{
    None,
    Positive,
    Negative,
}
