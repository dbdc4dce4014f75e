/*
 * Holds one nullable text property, lastVersionCode, which stays null until set.
 */
namespace Firebrigade.Core.Models.Logic;

public class VersionViewModel
{
    public string? lastVersionCode { get; set; }
}
