/*
 * Declares two MainActivity operations, importing default incident categories and initialising the
 * alarm filter, each with an optional completion callback.
 */
using FirebrigadeSMS.App.Android;

namespace FirebrigadeSMS.Interfaces;

public interface IIncidentCategoryService
{
    void ImportDefaultIncidentCategoriesWithModal(
        MainActivity mainActivity,
        bool firstAppRunCheck = false,
        Action? onCompleted = null);

    void InitAppAlarmFilter(
        MainActivity mainActivity,
        Action? onCompleted = null);
}
