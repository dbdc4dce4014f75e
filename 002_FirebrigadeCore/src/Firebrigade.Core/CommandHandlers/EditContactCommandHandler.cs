/*
 * Updates a contact by building a fresh PhoneNumber that carries the command's Id and saving it
 * through the store's insert-or-update SetAsync. Nothing is loaded from the store first.
 */
using Firebrigade.Core.Commands;
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;

namespace Firebrigade.Core.CommandHandlers;

public class EditContactCommandHandler
{
    private readonly IPhoneNumbersStore store;
    private readonly IAnalytics analytics;

    public EditContactCommandHandler(IPhoneNumbersStore store, IAnalytics analytics)
    {
        this.store = store;
        this.analytics = analytics;
    }

    public async Task Handle(EditContactCommand command, CancellationToken cancellationToken)
    {
        try
        {
            var number = new PhoneNumber {
                Id = command.Id,
                Name = command.Name,
                Phone = command.Phone,
                ActivateAlertForIncomingCall = command.ActivateAlertForIncomingCall
            };

            // A filter is copied only when it is not null. A null filter leaves the property at
            // the new object's default, not at the stored value, because the record is built from
            // scratch.
            if (command.FilterStart != null)
                number.FilterStart = command.FilterStart;

            if (command.FilterContains != null)
                number.FilterContains = command.FilterContains;

            await store.SetAsync(number);
        }
        catch (Exception ex)
        {
            analytics.TrackException(ex);
            throw;
        }
    }
}
