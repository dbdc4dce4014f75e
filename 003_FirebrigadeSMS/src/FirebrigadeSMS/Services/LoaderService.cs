/*
 * Shows a loader overlay view in an activity while work runs, without flashing it for quick work.
 * The two RunWithLoader methods wait 300 ms before showing the overlay and hide it when the work
 * ends; the async one also keeps a shown overlay up for at least 500 ms. ShowGlobalLoader and
 * HideGlobalLoader form a manual pair that shares the cached _overlay and the auto-hide timer
 * _timeoutCts. Every view change is marshalled to the UI thread. Exceptions are sent to analytics
 * and rethrown, except during the final hide.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Firebrigade.Contracts.Attributes;
using Firebrigade.Core.Extensions;
using Firebrigade.Core.Interfaces;
using FirebrigadeSMS.App.Android;
using FirebrigadeSMS.Interfaces;
using Activity = Android.App.Activity;

namespace FirebrigadeSMS.Services
{
    [AutoInjectable<ILoaderService>]
    public class LoaderService : ILoaderService
    {
        private readonly IAnalytics _analytics;
        /// <summary>
        /// The view is found once by ShowGlobalLoader or HideGlobalLoader and reused afterwards;
        /// the RunWithLoader methods look it up on each call instead.
        /// </summary>
        private View? _overlay;
        /// <summary>
        /// This is the auto-hide timer of the latest ShowGlobalLoader; each show replaces it and
        /// each hide cancels it.
        /// </summary>
        private CancellationTokenSource? _timeoutCts;

        /// <summary>
        /// If the work finishes before this delay ends, the overlay never appears.
        /// </summary>
        private const int MinLoaderDelayMs = 300;
        /// <summary>
        /// Once visible, the async variant keeps the overlay up at least this long.
        /// </summary>
        private const int MinVisibleDurationMs = 500;

        public LoaderService(IAnalytics analytics)
        {
            _analytics = analytics;
        }

        /// <summary>
        /// Returns as soon as the callback is posted; the work's completion and failure never reach
        /// the caller, and a failure only reaches analytics.
        /// </summary>
        public void RunWithLoader(Activity activity, Action work, int timeoutSeconds = 15)
        {
            try
            {
                // Everything inside runs later on the main looper, so an exception from the lookup
                // below is thrown there and not caught by this method's catch.
                new Handler(Looper.MainLooper ?? throw new InvalidOperationException("MainLooper is null")).Post(() =>
                {
                    var overlay = activity.FindViewById<View>(Resource.Id.loader_overlay) ?? throw new InvalidOperationException("Loader overlay not found");

                    // This is completed exactly once, by success or failure, and both
                    // continuations below read it.
                    var workCompleted = new TaskCompletionSource();
                    var loaderShown = false;

                    Task.Run(() =>
                    {
                        try
                        {
                            work();
                            workCompleted.SetResult();
                        }
                        catch (Exception ex)
                        {
                            _analytics.TrackException(ex);
                            workCompleted.SetException(ex);
                        }
                    });

                    // Both steps decide on the UI thread, one after the other: the hide sees a show that came first,
                    // and a show that comes after the work completed doesn't happen.
                    Task.Delay(MinLoaderDelayMs)
                        .ContinueWith(_ =>
                        {
                            activity.RunOnUiThread(() =>
                            {
                                // Example: work that takes 100 ms is complete at this check, so
                                // nothing shows; work taking 2 s shows the overlay at about 300
                                // ms.
                                if (!workCompleted.Task.IsCompleted)
                                {
                                    loaderShown = true;
                                    overlay.Visibility = ViewStates.Visible;
                                    overlay.RequestLayout();
                                    overlay.Invalidate();
                                }
                            });
                        });

                    // ContinueWith runs for faulted tasks too, so the overlay is hidden even when
                    // the work threw.
                    workCompleted.Task.ContinueWith(_ =>
                    {
                        activity.RunOnUiThread(() =>
                        {
                            if (loaderShown)
                            {
                                overlay.Visibility = ViewStates.Gone;
                                overlay.Invalidate();
                            }
                        });
                    });
                });
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
                throw;
            }
        }

        /// <summary>
        /// Unlike the synchronous variant, the caller awaits the work and receives its exception.
        /// </summary>
        public async Task RunWithLoaderAsync(Activity activity, Func<Task> workAsync, int timeoutSeconds = 15)
        {
            View? overlay = null;
            var timeoutCts = new CancellationTokenSource();
            var delayCts = new CancellationTokenSource();
            var loaderShown = false;
            var loaderShownAt = DateTime.MinValue;
            try
            {
                overlay = activity.FindViewById<View>(Resource.Id.loader_overlay) ?? throw new InvalidOperationException("Loader overlay not found");

                var delayTask = Task.Delay(MinLoaderDelayMs, delayCts.Token);
                var timeoutTask = Task.Delay(TimeSpan.FromSeconds(timeoutSeconds), timeoutCts.Token);
                // Both timers start before the work is invoked, so the 300 ms counts from before
                // the work begins.
                var operationTask = workAsync();
                var firstCompletedTask = await Task.WhenAny(operationTask, delayTask);

                // The IsCompleted check covers work that finishes at the same moment as the delay.
                if (firstCompletedTask == delayTask && !operationTask.IsCompleted)
                {
                    loaderShown = true;
                    // The time is taken when the show is queued, and the finally block measures
                    // the minimum visible time from it.
                    loaderShownAt = DateTime.UtcNow;
                    activity.RunOnUiThread(() =>
                    {
                        overlay.Visibility = ViewStates.Visible;
                        overlay.RequestLayout();
                        overlay.Invalidate();
                    });
                }

                // A timeout only hides the overlay; the work is still awaited below, so the method
                // returns only when the work ends.
                if (await Task.WhenAny(operationTask, timeoutTask) == timeoutTask)
                {
                    HideGlobalLoader(activity);
                }

                timeoutCts.Cancel();
                delayCts.Cancel();
                // Awaiting rethrows the work's exception into the catch, which tracks it and
                // passes it on.
                await operationTask;
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
                throw;
            }
            finally
            {
                try
                {
                    if (overlay != null)
                    {
                        if (loaderShown)
                        {
                            // Example: shown at 300 ms, work done at 450 ms, so visibleFor is 150
                            // and remaining is 350 ms of extra wait; done at 1000 ms gives a
                            // negative remaining and an immediate hide.
                            var visibleFor = DateTime.UtcNow - loaderShownAt;
                            var remaining = TimeSpan.FromMilliseconds(MinVisibleDurationMs) - visibleFor;
                            if (remaining > TimeSpan.Zero)
                            {
                                await Task.Delay(remaining);
                            }
                        }

                        // The hide is queued whenever the overlay was found, after success,
                        // failure or timeout alike.
                        activity.RunOnUiThread(() =>
                        {
                            overlay.Visibility = ViewStates.Gone;
                            overlay.Invalidate();
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Cleanup errors are tracked but swallowed, so they can't replace the work's
                    // own exception.
                    _analytics.TrackException(ex);
                }
            }

        }

        /// <summary>
        /// Pair each call with HideGlobalLoader; otherwise the overlay hides itself after
        /// timeoutInSeconds.
        /// </summary>
        public void ShowGlobalLoader(Activity activity, int timeoutInSeconds = 15)
        {
            try
            {
                if (activity == null) return;

                activity.RunOnUiThread(() =>
                {
                    // After the first lookup, the cached view is reused whatever activity is
                    // passed later.
                    if (_overlay == null)
                    {
                        _overlay = activity.FindRequiredViewById<View>(Resource.Id.loader_overlay);
                    }

                    if (_overlay == null)
                        return;

                    _overlay.Visibility = ViewStates.Visible;
                    _overlay.RequestLayout();
                    _overlay.Invalidate();

                    // Cancelling the previous timer stops an older show from hiding this one.
                    // Example: show with 15 s at t=0, then show again at t=10, and the hide comes
                    // at t=25, not t=15.
                    _timeoutCts?.Cancel();
                    _timeoutCts = new CancellationTokenSource();

                    _ = Task.Delay(TimeSpan.FromSeconds(timeoutInSeconds), _timeoutCts.Token)
                          .ContinueWith(t =>
                          {
                              // A cancelled delay means a hide or a newer show already took over,
                              // so nothing happens.
                              if (!t.IsCanceled)
                              {
                                  HideGlobalLoader(activity);
                              }
                          });
                });
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
                throw;
            }
        }

        public void HideGlobalLoader(Activity activity)
        {
            try
            {
                if (activity == null) return;

                activity.RunOnUiThread(() =>
                {
                    // Stopping the pending auto-hide keeps it from firing on a later show.
                    _timeoutCts?.Cancel();

                    if (_overlay == null) _overlay = activity.FindRequiredViewById<View>(Resource.Id.loader_overlay);
                    if (_overlay != null)
                    {
                        _overlay.Visibility = ViewStates.Gone;
                        _overlay.RequestLayout();
                        _overlay.Invalidate();
                    }
                });
            }
            catch (Exception ex)
            {
                _analytics.TrackException(ex);
                throw;
            }
        }
    }
}
