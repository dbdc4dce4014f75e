/*
 * Handles a fragment result by reloading the held fragment's incident category list, then showing
 * a short saved toast in that fragment's context.
 */
using AndroidX.Activity;
using AndroidX.Fragment.App;
using Firebrigade.Contracts.Attributes;
using FirebrigadeSMS.App.Android.Fragments;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.Listeners;

[SupportedOSPlatform("android28.0")]
public class CategoriesImportResultListener : Java.Lang.Object, IFragmentResultListener
{
    private readonly IncidentCategoriesFragment _fragment;

    public CategoriesImportResultListener(IncidentCategoriesFragment fragment)
    {
        _fragment = fragment;
    }
    public void OnFragmentResult(string requestKey, Android.OS.Bundle result)
    {
        // The request key and the result bundle are never read, so every result sent here triggers
        // the same reload and toast.
        _fragment.LoadIncidentCategoryListWithLoader();
        Firebrigade.Core.Helpers.DialogHelper.ShowToastMessage(_fragment.RequireContext(), Resource.String.message_saved, Android.Widget.ToastLength.Short);
    }
}
