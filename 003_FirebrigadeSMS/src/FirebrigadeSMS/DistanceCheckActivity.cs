/*
 * Screen that shows the last known distance from base and how long the periodic location check has
 * run, both read once a second from the preference store. When the app is not initialized,
 * OnCreate redirects to SplashActivity with a destination extra. Otherwise it resolves analytics,
 * preferences and the location service from the container and binds the views. A background loop
 * started by PeriodicUiUpdate calls UpdateUI, which moves the reads and text updates onto the UI
 * thread, and waits a second between runs until its token is cancelled. Stop also halts the
 * location service's periodic check, while Close only ends the screen; both, and OnDestroy, cancel
 * the loop.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;

namespace FirebrigadeSMS.App.Android
{
    [SupportedOSPlatform("android28.0")]
    [Activity(Label = "Distance Check", Theme = "@style/Theme.MaterialComponents.Light.NoActionBar")]
    public class DistanceCheckActivity : Activity
    {
        private IAnalytics _analytics;
        private IPreferenceStore _preferenceStore;
        private ILocationService _locationService;
        /// <summary>
        /// Owned by this activity: created in PeriodicUiUpdate, cancelled by both button handlers
        /// and OnDestroy, and disposed and cleared only in OnDestroy.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private Button _buttonStop;
        private Button _buttonClose;
        private TextView _textDistance;
        private TextView _textDuration;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The splash intent names this screen as its destination, and this instance finishes
            // before any view or service is set up.
            if (!App.IsInitialized)
            {
                var splashIntent = new Intent(this, typeof(SplashActivity));
                splashIntent.PutExtra(SplashActivity.DestinationExtra, SplashActivity.DistanceCheckDestination);
                StartActivity(splashIntent);
                Finish();
                return;
            }

            SetContentView(Resource.Layout.activity_distance_check);

            var serviceProvider = App.ContainerScope!.ServiceProvider;
            _analytics = serviceProvider.GetRequiredService<IAnalytics>();
            _preferenceStore = serviceProvider.GetRequiredService<IPreferenceStore>();
            _locationService = serviceProvider.GetRequiredService<ILocationService>();

            _buttonStop = this.FindRequiredViewById<Button>(Resource.Id.button_stop_distance_check);
            _buttonClose = this.FindRequiredViewById<Button>(Resource.Id.button_close);
            _textDistance = this.FindRequiredViewById<TextView>(Resource.Id.text_current_distance_value);
            _textDuration = this.FindRequiredViewById<TextView>(Resource.Id.text_duration_value);


            // The button is disabled while the handler runs so it cannot be tapped again; the
            // finally block re-enables it and shows the info toast even if the handler throws.
            _buttonStop.Click += (_, _) =>
            {
                _buttonStop.Enabled = false;
                try
                {
                    OnStopDistanceCheckClicked();
                }
                finally
                {
                    _buttonStop.Enabled = true;
                    DialogHelper.ShowToastMessage(this, Resource.String.message_info_line);
                }
            };

            // Same disable, run and re-enable pattern as the Stop button, but without stopping the
            // location service.
            _buttonClose.Click += (_, _) =>
            {
                _buttonClose.Enabled = false;
                try
                {
                    OnCloseClicked();
                }
                finally
                {
                    _buttonClose.Enabled = true;
                    DialogHelper.ShowToastMessage(this, Resource.String.message_info_line);
                }
            };
            // Started last, after every view and service field is set, because UpdateUI reads them
            // on each tick.
            PeriodicUiUpdate();

        }

        #region Periodic UI update

        private void PeriodicUiUpdate()
        {
            // Each call replaces the field with a new source; the loop captures its own token, so
            // cancelling the current source stops only the loop started with it.
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;

            _ = Task.Run(async () =>
            {
                // UpdateUI runs before the first wait, so values appear at once and then roughly
                // every second.
                while (!cancellationToken.IsCancellationRequested)
                {
                    UpdateUI();
                    try
                    {
                        await Task.Delay(1000, cancellationToken);
                    }
                    catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                }
            });
        }

        private void StopPeriodicUiUpdate()
        {
            _cancellationTokenSource?.Cancel();
        }

        private void UpdateUI()
        {
            if (this == null) return;

            RunOnUiThread(() =>
            {
                // When the keys are missing, the distance defaults to 0, so the view shows "0 m",
                // and the duration defaults to null.
                float distance = _preferenceStore.GetValue("PrefsLastKnownDistanceFromBase", 0f);
                string duration = _preferenceStore.GetValue<string>("PrefsPeriodicLocationCheckDuration", null);

                // Concatenation formats the float with the current culture, so 12.5 shows as "12.5
                // m" or "12,5 m" depending on the locale.
                _textDistance.Text = distance + " m";
                _textDuration.Text = duration;
            });
        }

        #endregion

        #region Event Handlers

        private void OnStopDistanceCheckClicked()
        {
            _analytics.PublishInfo("Manual stop for periodic location update.");
            // Stopping the service's periodic check is what sets Stop apart from Close; the UI
            // loop is then cancelled and the screen finished.
            _locationService.StopPeriodicDistanceCheck();
            StopPeriodicUiUpdate();
            Finish();
        }

        private void OnCloseClicked()
        {
            StopPeriodicUiUpdate();
            Finish();
        }
        #endregion

        /// <summary>
        /// Cancel runs before Dispose so the loop sees the request; the field is then set to null,
        /// which turns later StopPeriodicUiUpdate calls into no-ops.
        /// </summary>
        protected override void OnDestroy()
        {
            StopPeriodicUiUpdate();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
            base.OnDestroy();
        }
    }
}
