/*
 * There are three states; Current equals Actual and MayaBeOld equals Old.
 */
namespace Firebrigade.Core.Enums;

public enum VersionState
{
    Unknown, Actual, Old,
    Current = Actual, MayaBeOld = Old
}
