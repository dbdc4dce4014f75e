/*
 * Holds no data; GetAllCallPhoneNumbersQueryHandler.Handle takes an instance as its request but
 * never reads it.
 */
namespace Firebrigade.Core.Queries;

public class GetAllCallPhoneNumbersQuery
{
    public GetAllCallPhoneNumbersQuery()
    {
    }
}
