// Stands in for Android.App.Application's activity lifecycle callbacks, which the component runtime raises.
namespace Android.App
{
    public partial class Application
    {
        readonly List<IActivityLifecycleCallbacks> _lifecycleCallbacks = new();

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _lifecycleCallbacks.Add(callback);
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _lifecycleCallbacks.Remove(callback);

        /// <summary>
        /// Only callbacks registered on the Application held in the static Context are ever called
        /// here, whereas Android dispatches each Application's own registered callbacks.
        /// </summary>
        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            if (Context is Application app) foreach (var c in app._lifecycleCallbacks.ToList()) call(c);
        }

        public partial interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Android.OS.Bundle? savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }
    }
}
