/*
 * Copies an AddContactCommand's fields into a new PhoneNumber and saves it through the
 * phone-number store's insert-or-update SetAsync. Id is never assigned, so the entity keeps its
 * default id value.
 */
using Firebrigade.Core.Commands;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;

namespace Firebrigade.Core.CommandHandlers;

public class AddContactCommandHandler
{
    private readonly IPhoneNumbersStore store;
    private readonly IAnalytics analytics;

    public AddContactCommandHandler(IPhoneNumbersStore store, IAnalytics analytics)
    {
        this.store = store;
        this.analytics = analytics;
    }

    public async Task Handle(AddContactCommand command, CancellationToken cancellationToken)
    {
        try
        {
            var number = new PhoneNumber {
                Name = command.Name,
                Phone = command.Phone,
                ActivateAlertForIncomingCall = command.ActivateAlertForIncomingCall,
                FilterStart = command.FilterStart,
                FilterContains = command.FilterContains
            };

            await store.SetAsync(number);
        }
        catch (Exception ex)
        {
            // The failure is tracked without a message and then rethrown, so the caller can react
            // to it.
            analytics.TrackException(ex);
            throw;
        }
    }
}
