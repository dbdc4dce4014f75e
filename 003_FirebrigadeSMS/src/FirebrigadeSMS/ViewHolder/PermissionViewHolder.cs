/*
 * Holds the views of one permissions-list row: its name, status icon and description, plus the
 * click handler of its current binding.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Firebrigade.Core.Extensions;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.ViewHolders;

[SupportedOSPlatform("android28.0")]
public class PermissionViewHolder(View itemView) : RecyclerView.ViewHolder(itemView)
{
    /// <summary>
    /// Each view is looked up once when the holder is built, so later binds of this recycled row
    /// reuse it; the id's name is passed as text with each id.
    /// </summary>
    public TextView PermissionName { get; } = GuardExtensions.FindRequiredViewById<TextView>(itemView, Resource.Id.tv_permission_name, "Resource.Id.tv_permission_name");
    public ImageView PermissionStatus { get; } = GuardExtensions.FindRequiredViewById<ImageView>(itemView, Resource.Id.iv_permission_icon, "Resource.Id.iv_permission_icon");
    public TextView PermissionDescription { get; } = GuardExtensions.FindRequiredViewById<TextView>(itemView, Resource.Id.tv_permission_description, "Resource.Id.tv_permission_description");
    // The click handler of the row's current binding (replaced when the holder is bound again).
    public EventHandler? ItemClick { get; set; }
}
