/*
 * Runs a two-step first-run setup on Android. The first dialog offers to import default incident
 * categories, and the second offers to set a default alarm filter. Preference flags record which
 * steps are done, so a restarted setup skips the steps already finished. The import runs on a
 * background task, then returns to the UI thread to record completion, raise a fragment result and
 * open the filter dialog. A failed import reopens the category dialog. The caller's onCompleted is
 * passed along the chain and runs once the filter step ends or is skipped.
 */
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Helpers;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.App.Android;
using FirebrigadeSMS.Interfaces;
using Google.Android.Material.Dialog;
using Activity = Android.App.Activity;

namespace FirebrigadeSMS.Services
{
    [AutoInjectable<IIncidentCategoryService>]
    public class IncidentCategoryService : IIncidentCategoryService
    {
        private readonly IPreferenceStore preferences;
        private readonly IIncidentCategoryStore incidentCategoryStore;
        private readonly IAnalytics analytics;
        private readonly ILoaderService _loaderService;

        public IncidentCategoryService
        (
            IPreferenceStore preferences,
            IIncidentCategoryStore incidentCategoryStore,
            IAnalytics analytics,
            ILoaderService loaderService
        )
        {
            this.preferences = preferences;
            this.incidentCategoryStore = incidentCategoryStore;
            this.analytics = analytics;
            _loaderService = loaderService;
        }

        /// <summary>
        /// Imports default incident categories with modal dialog
        /// </summary>
        public void ImportDefaultIncidentCategoriesWithModal(MainActivity mainActivity, bool firstAppRunCheck = false, Action? onCompleted = null)
        {
            // When firstAppRunCheck is false, both flags are ignored and the category dialog is
            // always shown.
            if (firstAppRunCheck)
            {
                // A missing key reads as true, so a fresh install counts as a first run; only
                // CompleteFilterStep clears this flag.
                var firstAppRun = preferences.GetValue("first_app_run", true);
                if (!firstAppRun)
                {
                    onCompleted?.Invoke();
                    return;
                }

                // If categories were already decided in an earlier, interrupted run, skip straight
                // to the filter step.
                var categoriesCompleted = preferences.GetValue("PrefsFirstRunCategoriesCompleted", false);
                if (categoriesCompleted)
                {
                    InitAppAlarmFilter(mainActivity, onCompleted);
                    return;
                }
            }

            var alertDialog = new MaterialAlertDialogBuilder(mainActivity)
            .SetTitle(FirebrigadeSMS.App.Android.Resource.String.ScenarioSelectTitle)!
            .SetMessage(FirebrigadeSMS.App.Android.Resource.String.ScenarioSelectText)!
            .SetCancelable(false)!
            .SetPositiveButton(FirebrigadeSMS.App.Android.Resource.String.SettingsYesButton, (sender, args) =>
            {
                // The loader is shown on the UI thread before the task starts and hidden in the
                // finally below; the early activity checks return before that finally is reached.
                _loaderService.ShowGlobalLoader(mainActivity);

                // The import runs off the UI thread; MakeImportIncidentCategories rethrows after
                // tracking, so a failure leaves importSucceeded false.
                Task.Run(() =>
                {
                    var importSucceeded = false;

                    try
                    {
                        MakeImportIncidentCategories(mainActivity);
                        importSucceeded = true;
                    }
                    catch (Exception ex)
                    {
                        analytics.TrackException(ex, "Importing default incident categories failed.");
                    }

                    // This check avoids queuing UI work for a finishing or destroyed activity, and
                    // it is repeated inside because the state can change before the posted action
                    // runs.
                    if (!CanUseActivity(mainActivity))
                    {
                        return;
                    }

                    mainActivity.RunOnUiThread(() =>
                    {
                        if (!CanUseActivity(mainActivity))
                        {
                            return;
                        }

                        try
                        {
                            if (importSucceeded)
                            {
                                CompleteCategoriesStep(firstAppRunCheck);
                                // The bundle is empty, so listeners for "categories_imported"
                                // receive only the signal, with no data.
                                mainActivity.SupportFragmentManager.SetFragmentResult("categories_imported", new Android.OS.Bundle());
                                InitAppAlarmFilter(mainActivity, onCompleted);
                            }
                            else
                            {
                                // A failure reopens the same dialog with the same arguments so the
                                // user can retry or decline; each retry is a fresh dialog shown
                                // only after a button press.
                                ImportDefaultIncidentCategoriesWithModal(mainActivity, firstAppRunCheck, onCompleted);
                            }
                        }
                        catch (Exception ex)
                        {
                            // If continuing the setup throws, onCompleted is still invoked so the
                            // caller is not left waiting.
                            analytics.TrackException(ex, "Continuing first-run setup after category import failed.");
                            onCompleted?.Invoke();
                        }
                        finally
                        {
                            _loaderService.HideGlobalLoader(mainActivity);
                        }
                    });
                });
            })!
            .SetNegativeButton(FirebrigadeSMS.App.Android.Resource.String.SettingsNoButton, (sender, args) =>
            {
                // Declining counts as finishing the categories step and moves on to the filter
                // dialog.
                CompleteCategoriesStep(firstAppRunCheck);
                InitAppAlarmFilter(mainActivity, onCompleted);
            })!;

            // Show dialog
            alertDialog.Show();
        }

        /// <summary>
        /// Initializes app alarm filter
        /// </summary>
        public void InitAppAlarmFilter(MainActivity mainActivity, Action? onCompleted = null)
        {
            // CompleteFilterStep sets this flag to false once either filter button is pressed, so
            // later calls only invoke onCompleted.
            var firstAppRunFilter = preferences.GetValue("first_app_run_filter", true);
            if (!firstAppRunFilter)
            {
                onCompleted?.Invoke();
                return;
            }

            var alertDialog = new MaterialAlertDialogBuilder(mainActivity)
            .SetTitle(FirebrigadeSMS.App.Android.Resource.String.FilterSelectTitle)!
            .SetMessage(FirebrigadeSMS.App.Android.Resource.String.FilterSelectText)!
            .SetCancelable(false)!
            .SetPositiveButton(FirebrigadeSMS.App.Android.Resource.String.SettingsYesButton, (sender, args) =>
            {
                try
                {
                    _loaderService.ShowGlobalLoader(mainActivity);
                    // Stores the fixed filter text under alert_filter_contains.
                    preferences.SetValue("alert_filter_contains", "VYJEZD PRO");
                    mainActivity.CheckPermissions(withPermissionRequest: false);
                }
                catch (Exception ex)
                {
                    analytics.TrackException(ex);
                }
                finally
                {
                    // The finally marks the step done and invokes onCompleted even if storing the
                    // filter or checking permissions threw, so setup cannot stall on this dialog.
                    CompleteFilterStep();
                    _loaderService.HideGlobalLoader(mainActivity);
                    onCompleted?.Invoke();
                }
            })!
            .SetNegativeButton(FirebrigadeSMS.App.Android.Resource.String.SettingsNoButton, (sender, args) =>
            {
                CompleteFilterStep();
                mainActivity.CheckPermissions(withPermissionRequest: false);
                onCompleted?.Invoke();
            })!;

            // Show dialog
            alertDialog.Show();
        }

        /// <summary>
        /// The flag is written only in the first-run flow, so an import started with
        /// firstAppRunCheck false leaves first-run state untouched.
        /// </summary>
        private void CompleteCategoriesStep(bool firstAppRunCheck)
        {
            if (firstAppRunCheck)
            {
                preferences.SetValue("PrefsFirstRunCategoriesCompleted", true);
            }
        }

        /// <summary>
        /// Clearing first_app_run here means the whole first-run flow counts as finished only after
        /// the filter step, not after the category step.
        /// </summary>
        private void CompleteFilterStep()
        {
            preferences.SetValue("first_app_run_filter", false);
            preferences.SetValue("first_app_run", false);
        }

        /// <summary>
        /// The activity is unusable for dialogs, the fragment manager or UI posting once it is
        /// finishing or destroyed.
        /// </summary>
        private static bool CanUseActivity(MainActivity mainActivity)
        {
            return !mainActivity.IsFinishing && !mainActivity.IsDestroyed;
        }

        /// <summary>
        /// The exception is tracked and then rethrown so the caller can detect the failure; it is
        /// therefore tracked twice, once here and once with the caller's message.
        /// </summary>
        private void MakeImportIncidentCategories(MainActivity mainActivity)
        {
            try
            {
                incidentCategoryStore.ImportDefaultCategories(IncidentCategoryHelper.GetDefaultCategories(mainActivity));
            }
            catch (Exception ex)
            {
                analytics.TrackException(ex);
                throw;
            }
        }
    }
}
