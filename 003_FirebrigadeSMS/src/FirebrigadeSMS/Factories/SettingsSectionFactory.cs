/*
 * Builds an expandable settings section from views already in the layout: the section container,
 * its header, a ViewStub, and the header's title and two arrow images. It sets the title text and
 * passes these views to ExpandableSettingsSectionController. The section's own controller is made
 * by controllerFactory only when the stub is inflated, and a captured local shares it with the
 * returned controller.
 */
using Android.Views;
using Android.Widget;
using FirebrigadeSMS.App.Android.Controllers;

using Firebrigade.Core.Extensions;
using System;
using System.Runtime.Versioning;

#pragma warning disable GCS0008, GCS0009, GCS0010, GCS0011
namespace FirebrigadeSMS.Factories;

[SupportedOSPlatform("android28.0")]
public static class SettingsSectionFactory
{
    public static ExpandableSettingsSectionController InitSection(
        View rootView,
        int sectionContainerId,
        int stubId,
        int titleStringId,
        Func<View, BaseSettingsSectionController> controllerFactory)
    {
        var section = rootView
            .FindRequiredViewById<ViewGroup>(sectionContainerId);
        var header = section
            .FindRequiredViewById<View>(Resource.Id.header_container);
        var stub = section
            .FindRequiredViewById<ViewStub>(stubId);

        var title = header.FindRequiredViewById<TextView>(Resource.Id.tv_title);
        var arrowLeft = header.FindRequiredViewById<ImageView>(Resource.Id.iv_arrow_left);
        var arrowDown = header.FindRequiredViewById<ImageView>(Resource.Id.iv_arrow_down);

        // Falls back to a literal title when the root view has no Context.
        title.Text = rootView.Context?.GetString(titleStringId) ?? "Section title";

        // Stays null until onInflate runs, so getController returns null for a section that was
        // never expanded.
        BaseSettingsSectionController? controller = null;

        return new ExpandableSettingsSectionController(
            header: header,
            stub: stub,
            ivArrowLeft: arrowLeft,
            ivArrowDown: arrowDown,
            onInflate: (inflated) =>
            {
                controller = controllerFactory(inflated);
            },
            getController: () => controller
        );
    }
}
