/*
 * Names two alarm records: the call record whose timing data is copied and then deleted, and the
 * record that receives that data.
 */
namespace Firebrigade.Core.Commands;

public class RefreshCallAlertRecordCommand
{
    public long CallAlertId { get; set; }
    public long RealAlertId { get; set; }

    public RefreshCallAlertRecordCommand(long callAlertId, long realAlertId)
    {
        CallAlertId = callAlertId;
        RealAlertId = realAlertId;
    }
}
