/*
 * Makes a settings section collapse and expand when its header is tapped. Each toggle swaps two
 * arrow icons and shows or hides the section's content. On the first expand, the content is
 * inflated from a ViewStub and handed to the onInflate callback. Later expands just make that view
 * visible again and, if a controller factory was given, reload that controller's data. The reload
 * goes through the loader service when the hosting MainActivity can be found.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Firebrigade.Core.Helpers;
using FirebrigadeSMS.Enums;
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;
using static Android.Views.ViewGroup;
using static AndroidX.Core.Content.ContextCompat;

namespace FirebrigadeSMS.App.Android.Controllers
{
    [SupportedOSPlatform("android28.0")]
    public class ExpandableSettingsSectionController
    {
        private MainActivity _activity;
        private readonly View _header;
        private readonly ViewStub _stub;
        private readonly ImageView _ivArrowLeft;
        private readonly ImageView _ivArrowDown;
        private View? _inflatedView;
        private bool _isExpanded = false;
        private readonly Action<View> _onInflate;
        private readonly Func<BaseSettingsSectionController>? _getController;

        private ILoaderService _loaderService;

        public ExpandableSettingsSectionController(
            View header,
            ViewStub stub,
            ImageView ivArrowLeft,
            ImageView ivArrowDown,
            Action<View> onInflate,
            Func<BaseSettingsSectionController>? getController = null)
        {
            _header = header;
            _stub = stub;
            _ivArrowLeft = ivArrowLeft;
            _ivArrowDown = ivArrowDown;
            _onInflate = onInflate;
            _getController = getController;

            _loaderService = App.ContainerScope.ServiceProvider.GetRequiredService<ILoaderService>();

            var context = header.Context.GetRequiredValueOfType<Context>("header.Context");
            // The activity is taken either from the context itself or from a wrapping context's
            // BaseContext. It stays null if neither is a MainActivity, and then data is loaded
            // directly without the loader.
            _activity = (context as MainActivity) ?? (context as ContextWrapper)?.BaseContext as MainActivity;

            _header.Click += ToggleSection;
        }

        private void ToggleSection(object? sender, EventArgs e)
        {
            if (_isExpanded)
                Collapse();
            else
                Expand();
        }

        public void Expand()
        {
            // A ViewStub can be inflated only once, so the result is cached. On this first pass
            // only onInflate runs; LoadDataForSection is called only on later expands.
            if (_inflatedView == null)
            {
                var view = _stub.Inflate();
                _inflatedView = view;
                _onInflate?.Invoke(view);
            }
            else
            {
                _inflatedView.Visibility = ViewStates.Visible;

                if (_getController != null)
                {
                    if (_activity != null)
                    {
                        // The loader wraps the work, but the data load itself is posted back to
                        // the UI thread through RunOnUiThread.
                        _loaderService.RunWithLoader(
                            _activity,
                            () => _activity?.RunOnUiThread(() => _getController?.Invoke()?.LoadDataForSection()));
                    }
                    else
                    {
                        _getController?.Invoke()?.LoadDataForSection();
                    }
                }


            }

            _ivArrowLeft.Visibility = ViewStates.Gone;
            _ivArrowDown.Visibility = ViewStates.Visible;

            _isExpanded = true;
        }

        /// <summary>
        /// The inflated view is hidden, not discarded, so the next Expand reuses it. Collapsing
        /// before any expand only swaps the arrows.
        /// </summary>
        private void Collapse()
        {
            if (_inflatedView != null)
                _inflatedView.Visibility = ViewStates.Gone;

            _ivArrowLeft.Visibility = ViewStates.Visible;
            _ivArrowDown.Visibility = ViewStates.Gone;

            _isExpanded = false;
        }
    }
}
