/*
 * Fetches all call-alert phone numbers from the phone-number store by awaiting its asynchronous
 * call, and reports any failure before passing it on.
 */
using Firebrigade.Core.Interfaces;
using Firebrigade.Core.Models;
using Firebrigade.Core.Queries;

namespace Firebrigade.Core.QueryHandlers;

public class GetAllCallPhoneNumbersQueryHandler
{
    private readonly IAnalytics _analytics;
    private readonly IPhoneNumbersStore _phoneNumbersStore;

    public GetAllCallPhoneNumbersQueryHandler(IAnalytics analytics, IPhoneNumbersStore phoneNumbersStore)
    {
        _analytics = analytics;
        _phoneNumbersStore = phoneNumbersStore;
    }

    public async Task<IEnumerable<PhoneNumber>> Handle(GetAllCallPhoneNumbersQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // The await makes a faulted store task land in the catch below; returning the task
            // directly would skip the logging.
            return await _phoneNumbersStore.GetAllCallAlertNumbers();
        }
        catch (Exception ex)
        {
            // The exception is logged without extra context and rethrown, so the caller sees it as
            // a faulted task.
            _analytics.TrackException(ex);
            throw;
        }
    }
}
