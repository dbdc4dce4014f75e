/*
 * Counts of alerts grouped by reaction: none, positive and negative.
 */
namespace Firebrigade.Core.Models;

public class AlertReactionStatistic
{
    public int NoneCount { get; set; }
    public int PositiveCount { get; set; }
    public int NegativeCount { get; set; }
}
