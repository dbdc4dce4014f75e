/*
 * Input for updating the contact identified by Id, read by EditContactCommandHandler.
 */
namespace Firebrigade.Core.Commands;

public class EditContactCommand
{
    public long Id { get; }
    public string Name { get; }
    public string Phone { get; }
    /// <summary>
    /// Null means not supplied: the handler skips copying either filter when it is null.
    /// </summary>
    public string? FilterStart { get; }
    public string? FilterContains { get; }
    /// <summary>
    /// The handler always copies this flag, so an edit that omits it turns call alerts off.
    /// </summary>
    public bool ActivateAlertForIncomingCall { get; }

    public EditContactCommand(
        long id,
        string name,
        string phone,
        string? filterStart = null,
        string? filterContains = null, bool activateAlertForIncomingCall = false)
    {
        Id = id;
        Name = name;
        Phone = phone;
        FilterStart = filterStart;
        FilterContains = filterContains;
        ActivateAlertForIncomingCall = activateAlertForIncomingCall;
    }
}
