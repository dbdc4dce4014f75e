/*
 * Handles a broadcast that carries an alarm's phone, message, alert record id and initiator, and
 * opens AlertActivity for it. OnReceive resolves analytics from the app container, checks the
 * context, the intent and its extras through Guard, and stores the initiator for later log
 * entries. It then passes the values to UnlockScreenAndTryToOpenAlertActivity. On older Android
 * versions that method may first show the device credential screen, but every path that does not
 * throw ends in StartAlertActivityDirectly. That method rebuilds the extras and starts the
 * activity in a new task. Each method logs an exception to analytics and rethrows it.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Firebrigade.Core.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Versioning;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Extensions;
using FirebrigadeSMS.Helpers;


namespace FirebrigadeSMS.App.Android
{
    [SupportedOSPlatform("android28.0")]
    [BroadcastReceiver]
    public class AlternativeAlarmReceiver : BroadcastReceiver
    {
        /// <summary>
        /// Resolved with ??= on the first OnReceive, so later broadcasts handled by the same
        /// instance reuse it.
        /// </summary>
        private IAnalytics _analytics;
        /// <summary>
        /// Initiator tag read from the extras and attached to each info entry published to
        /// analytics.
        /// </summary>
        private string AlarmIniciator = string.Empty;
        /// <summary>
        /// Kept from OnReceive so the helper methods can call GetSystemService and StartActivity
        /// without passing it along.
        /// </summary>
        private Context context;

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // ContainerScope is dereferenced with !, so this relies on the app container
                // having been built before a broadcast arrives.
                var provider = App.ContainerScope!.ServiceProvider;
                _analytics ??= provider.GetRequiredService<IAnalytics>();
                this.context = Guard.GetRequiredValueOfType<Context>(context, nameof(context));
                Intent validIntent = Guard.GetRequiredValueOfType<Intent>(intent, nameof(intent));
                Bundle bundle = Guard.GetRequiredValueOfType<Bundle>(validIntent.Extras, "validIntent.Extras");

                // Stored in a field rather than passed on, because both helper methods include it
                // in their analytics entries.
                AlarmIniciator = bundle.GetString("alarmIniciator");

                string phone = bundle.GetString("phone");
                string message = bundle.GetString("message");
                // Bundle.GetLong yields 0 when the key is absent, and that value is forwarded
                // unchanged as AlertRecordId.
                long alertId = bundle.GetLong("AlertRecordId");

                UnlockScreenAndTryToOpenAlertActivity(phone, message, alertId);
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex, "AlternativeAlarmReceiver - OnReceive failed.");
                // Rethrowing after logging lets the failure leave OnReceive instead of being
                // swallowed.
                throw;
            }
        }

        private void UnlockScreenAndTryToOpenAlertActivity(string phoneNumber, string message, long alertId)
        {
            try
            {
                // Only versions below AndroidConstants.ApiAndroid10 try the keyguard credential
                // screen; newer ones go straight to the alert activity.
                if ((int)Build.VERSION.SdkInt < AndroidConstants.ApiAndroid10)
                {
                    KeyguardManager manager = (KeyguardManager)context?.GetSystemService(Context.KeyguardService);
                    // Without a keyguard service there is no lock state to check, so the alert
                    // opens directly.
                    if (manager == null)
                    {
                        StartAlertActivityDirectly(phoneNumber, message, alertId);
                        return;
                    }


                    if (!manager.IsKeyguardLocked)
                    {
                        // is unlocked
                        StartAlertActivityDirectly(phoneNumber, message, alertId);
                    }
                    else
                    {
                        // CreateConfirmDeviceCredentialIntent returns null when no secure lock is
                        // set, which is why the else branch below still opens the alert.
                        Intent intent = manager.CreateConfirmDeviceCredentialIntent("Odemknout zařízení", "Zadejte své heslo pro pokračování");
                        if (intent != null)
                        {
                            _analytics.PublishInfo("Device is locked - show password screen.", new { AlarmIniciator });
                            // NewTask is required because the activity is started from a
                            // receiver's context rather than from an activity.
                            intent.AddFlags(ActivityFlags.NewTask);
                            context?.StartActivity(intent);
                            // The alert activity is started right after the credential screen,
                            // without waiting for the user to confirm, so both launches happen
                            // back to back.
                            StartAlertActivityDirectly(phoneNumber, message, alertId);
                        }
                        else
                        {
                            StartAlertActivityDirectly(phoneNumber, message, alertId);
                        }
                    }
                }
                else
                {
                    // odemknuti nepodporuje
                    StartAlertActivityDirectly(phoneNumber, message, alertId);
                }
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex, "AlternativeAlarmReceiver - UnlockScreen failed.");
                throw;
            }
        }

        private void StartAlertActivityDirectly(string phoneNumber, string message, long alertId)
        {
            try
            {
                _analytics.PublishInfo("Try to open alert activity from alternative receiver.", new { AlarmIniciator });

                // A new bundle is built instead of forwarding the incoming intent;
                // isNotificationStart is sent as the string "false", not as a boolean.
                var alertExtras = new Bundle();
                alertExtras.PutString("message", message);
                alertExtras.PutString("phone", phoneNumber);
                alertExtras.PutString("isNotificationStart", "false");
                alertExtras.PutLong("AlertRecordId", alertId);
                var alertIntent = new Intent(this.context, typeof(AlertActivity));
                alertIntent.PutExtras(alertExtras);
                // ClearTop alongside NewTask clears any activities above an existing AlertActivity
                // in its task before the intent is delivered.
                alertIntent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
                context?.StartActivity(alertIntent);
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex, "AlternativeAlarmReceiver - StartAlertActivityDirectly failed.");
                throw;
            }
        }
    }
}
