/*
 * Pairs a permission string with integer name and description and a settable granted flag.
 */
namespace FirebrigadeSMS.ViewModels;

public class PermissionItemViewModel(string permission, int name, int description)
{
    public string Permission { get; } = permission;
    public int Name { get; } = name;
    public int Description { get; } = description;
    public bool IsGranted { get; set; } = false;
}
