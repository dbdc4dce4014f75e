using Firebrigade.Core.Models;

namespace Firebrigade.Core.Interfaces;

public interface IPhoneNumbersStore
{
    /// <summary>
    /// Synchronně smaže záznam s daným id.
    /// </summary>
    void Delete(long id);

    /// <summary>
    /// Synchronně smaže daný záznam.
    /// </summary>
    void Delete(PhoneNumber number);

    /// <summary>
    /// Synchronně načte všechny zaznamy.
    /// </summary>
    List<PhoneNumber> Get();

    /// <summary>
    /// Synchronně načte záznam podle telefonního čísla.
    /// </summary>
    PhoneNumber? GetByPhone(string phone);

    /// <summary>
    /// Synchronně načte záznam podle jména.
    /// </summary>
    PhoneNumber? GetByName(string name);

    /// <summary>
    /// Synchronně vloží nebo aktualizuje daný záznam.
    /// </summary>
    /// <param name="number">prvek kontaktu</param>
    /// <returns>Id vloženého nebo aktualizovaného záznamu.</returns>
    long Set(PhoneNumber number);

    /// <summary>
    /// Asynchronně smaže záznam s daným id.
    /// </summary>
    Task DeleteAsync(long id);

    /// <summary>
    /// Asynchronně smaže daný záznam.
    /// </summary>
    Task DeleteAsync(PhoneNumber number);

    /// <summary>
    /// Asynchronně načte všechny zaznamy.
    /// </summary>
    Task<List<PhoneNumber>> GetAsync();

    /// <summary>
    /// Asynchronně načte záznam podle telefonního čísla.
    /// </summary>
    Task<PhoneNumber?> GetByPhoneAsync(string phone);

    /// <summary>
    /// Asynchronně načte záznam podle jména.
    /// </summary>
    Task<PhoneNumber?> GetByNameAsync(string name);

    /// <summary>
    /// Asynchronně vloží nebo aktualizuje daný záznam.
    /// </summary>
    Task<long> SetAsync(PhoneNumber number);

    /// <summary>
    /// Asynchronně načte záznamy kontaktů, které mají povolenou aktivaci alarmu volaním.
    /// </summary>
    Task<IEnumerable<PhoneNumber>> GetAllCallAlertNumbers();
}
