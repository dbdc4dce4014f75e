/*
 * Storage for incident categories, offered in synchronous and asynchronous forms.
 * AddAlarmCommandHandler reads every category through GetAllAsync to pick one by its key text.
 */
using Firebrigade.Core.Models;

namespace Firebrigade.Core.Interfaces;

public interface IIncidentCategoryStore
{
    #region Sync

    /// <summary>
    /// GetById exists only in synchronous form and returns null when the id is not found.
    /// </summary>
    IncidentCategory? GetById(long id);
    void Delete(IncidentCategory incidentCategory);
    void Delete(long id);
    List<IncidentCategory> GetAll();
    long Set(IncidentCategory incidentCategory);
    /// <summary>
    /// Takes a list of default categories to import into the store.
    /// </summary>
    void ImportDefaultCategories(List<IncidentCategory> defaultCategories);

    #endregion Sync

    #region Async

    Task DeleteAsync(IncidentCategory incidentCategory);
    Task DeleteAsync(long id);
    Task<List<IncidentCategory>> GetAllAsync();
    Task<long> SetAsync(IncidentCategory incidentCategory);
    Task ImportDefaultCategoriesAsync(List<IncidentCategory> defaultCategories);

    #endregion Async
}
