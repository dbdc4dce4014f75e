namespace Firebrigade.Core.Enums;

public enum VersionState
{
    Unknown, Actual, Old
}
