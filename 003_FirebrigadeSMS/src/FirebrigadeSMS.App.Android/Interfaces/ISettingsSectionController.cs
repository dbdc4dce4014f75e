/*
 * Declares four parameterless setup steps for a settings section controller.
 */
namespace FirebrigadeSMS.App.Android.Interfaces;

public interface ISettingsSectionController
{
    void Init();
    void InitUIElements();
    void LoadDataForSection();
    void RegisterListeners();
}
