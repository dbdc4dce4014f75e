/*
 * Binds a list of permission entries, each with a localised name, description and a green or red
 * status icon. Tapping a row that is not yet granted asks the system for that permission. The row
 * then checks the permission again and asks the RecyclerView to rebind that one item, so the icon
 * follows the new state.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using FirebrigadeSMS.Helpers;
using FirebrigadeSMS.ViewHolders;
using FirebrigadeSMS.ViewModels;
using static Firebrigade.Core.Helpers.Guard;
namespace FirebrigadeSMS.Adapters;

[SupportedOSPlatform("android28.0")]
public class PermissionAdapter : RecyclerView.Adapter
{
    private readonly List<PermissionItemViewModel> _permissions;
    private readonly Context _context;
    private readonly Activity _activity;

    public PermissionAdapter(Activity activity, Context context, List<PermissionItemViewModel> permissions)
    {
        _context = context;
        _permissions = permissions;
        _activity = activity;
    }

    public override int ItemCount => _permissions.Count;

    /// <summary>
    /// Only PermissionViewHolder rows are bound; any other holder type is left as it is.
    /// </summary>
    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        if (holder is PermissionViewHolder permissionViewHolder)
        {
            var validContext = _context.GetRequiredValueOfType<Context>(nameof(_context));
            var resources = validContext.Resources.GetRequiredValueOfType<Android.Content.Res.Resources>($"{nameof(validContext)}.{nameof(validContext.Resources)}");
            var permission = _permissions[position];

            // Name and Description hold string resource ids, which are resolved here through the
            // context resources.
            permissionViewHolder.PermissionName.Text = resources.GetString(permission.Name);
            permissionViewHolder.PermissionDescription.Text = resources.GetString(permission.Description);

            // Captured when the row is bound; the click handler uses this value, not a fresh
            // check, to decide whether to ask.
            var isGranted = permission.IsGranted;

            permissionViewHolder.PermissionStatus.SetImageResource(isGranted ? Resource.Drawable.validation : Resource.Drawable.validation);
            permissionViewHolder.PermissionStatus.SetImageResource(isGranted ? Resource.Drawable.verified : Resource.Drawable.validation);
            // Tints the icon green when granted and red otherwise.
            permissionViewHolder.PermissionStatus.SetColorFilter(new Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(validContext, isGranted ? Resource.Color.green : Resource.Color.red)));

            // The holder keeps its handler so it can be detached before a new one is attached.
            // Rebinding a recycled holder therefore leaves one handler per row, not one per bind.
            permissionViewHolder.ItemView.Click -= permissionViewHolder.ItemClick;
            permissionViewHolder.ItemClick = (sender, e) =>
            {
                if (!isGranted)
                {
                    PermissionHelper.RequestPermission(_activity, permission.Permission);
                }

                // Update status on click.
                permission.IsGranted = PermissionHelper.HasPermission(_context, permission.Permission);
                // Triggers OnBindViewHolder for this position again, which redraws the icon and
                // attaches a new handler with the updated state.
                _activity.RunOnUiThread(() => NotifyItemChanged(position));
            };
            permissionViewHolder.ItemView.Click += permissionViewHolder.ItemClick;
        }
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var validContext = parent.Context.GetRequiredValueOfType<Context>($"{nameof(parent)}.{nameof(parent.Context)}");
        var inflater = LayoutInflater.From(validContext).GetRequiredValueOfType<LayoutInflater>("itemView");
        var itemView = inflater.Inflate(Resource.Layout.permission_item, parent, false);

        var validItemView = itemView.GetRequiredValueOfType<View>("view");

        return new PermissionViewHolder(validItemView);
    }
}
