/*
 * Re-exposes the Android designer resource IDs under this namespace without adding members.
 */
namespace Firebrigade.Core
{
    public class Resource : _Microsoft.Android.Resource.Designer.Resource
    {
    }
}
