/*
 * Holds the raw sender number and message text; AddAlarmCommandHandler replaces blank values.
 */
namespace Firebrigade.Core.Commands;

public class AddAlarmCommand
{
    public string PhoneNumber { get; init; }
    public string Message { get; init; }

    public AddAlarmCommand(string phoneNumber, string message)
    {
        PhoneNumber = phoneNumber;
        Message = message;
    }
}
