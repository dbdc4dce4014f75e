/*
 * Exposes the generated Android resource IDs under this app's namespace as Resource.
 */
namespace FirebrigadeSMS.App.Android
{
    public class Resource : _Microsoft.Android.Resource.Designer.Resource
    {
    }
}
