/*
 * Six screen identifiers; MainApp is zero and therefore the default value.
 */
namespace FirebrigadeSMS.Enums;

public enum ApplicationScreens
{
    MainApp,
    PhoneList,
    AppSettings,
    EditContsctForm,
    IncidentCategoryList,
    EditIncidentCategory
}
