/*
 * Immutable input for creating a contact. The optional filters default to null and call alerts
 * default to off.
 */
namespace Firebrigade.Core.Commands;

public class AddContactCommand
{
    public string Name { get; private set; }
    public string Phone { get; private set; }
    public string? FilterStart { get; }
    public string? FilterContains { get; }
    public bool ActivateAlertForIncomingCall { get; }

    /// <summary>
    /// No validation happens here; AddContactCommandHandler copies all five values exactly as
    /// given.
    /// </summary>
    public AddContactCommand(string name, string phone, string? filterStart = null, string? filterContains = null, bool activateAlertForIncomingCall = false)
    {
        Name = name;
        Phone = phone;
        FilterStart = filterStart;
        FilterContains = filterContains;
        ActivateAlertForIncomingCall = activateAlertForIncomingCall;
    }
}
