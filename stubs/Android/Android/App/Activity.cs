// Stands in for Android.App.Activity: the lifecycle that the component runtime (StandIn/Components.cs) drives, results and permission requests.
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    public partial class Activity : Android.Views.ContextThemeWrapper
    {
        internal bool Started, Resumed;
        /// <summary>
        /// Only the runtime sets it here; Android also lets an activity replace it through the
        /// Intent setter.
        /// </summary>
        public Intent? Intent { get; private set; }
        public Application? Application => Android.App.Application.Context as Application;
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; private set; }

        protected virtual void OnCreate(Android.OS.Bundle? savedInstanceState) => Android.App.Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        protected virtual void OnStart() => Android.App.Application.Dispatch(c => c.OnActivityStarted(this));
        protected virtual void OnResume() => Android.App.Application.Dispatch(c => c.OnActivityResumed(this));
        protected virtual void OnPause() => Android.App.Application.Dispatch(c => c.OnActivityPaused(this));
        protected virtual void OnStop() => Android.App.Application.Dispatch(c => c.OnActivityStopped(this));
        protected virtual void OnDestroy() => Android.App.Application.Dispatch(c => c.OnActivityDestroyed(this));
        protected virtual void OnNewIntent(Intent? intent) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent? data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnKeyDown(Android.Views.Keycode keyCode, Android.Views.KeyEvent? e) => keyCode == Android.Views.Keycode.Back;
        public virtual bool OnKeyUp(Android.Views.Keycode keyCode, Android.Views.KeyEvent? e)
        {
            if (keyCode != Android.Views.Keycode.Back) return false;
            OnBackPressed();
            return true;
        }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }

        // Like the system, finishing happens on the main thread after the current callback returns.
        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            AndroidStandIn.Phone.Post(() => AndroidStandIn.Phone.Destroy(this));
        }

        // A pick is answered by the host's `pick <value>`: the picked row of the table the intent names (`back`: cancelled, no data); anything else starts as usual.
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            if (intent.Action == Intent.ActionPick && intent.ComponentType is null)
                AndroidStandIn.Phone.AwaitPick(intent.Data?.ToString() ?? intent.Action, value => OnActivityResult(requestCode, value is null ? Result.Canceled : Result.Ok,
                    value is null ? null : new Intent().SetData(Android.Net.Uri.Parse(intent.Data is null ? value : $"{intent.Data}/{System.Uri.EscapeDataString(value)}"))));
            else
                StartActivity(intent);
        }

        // The permission dialog pauses the activity; the phone grants what the manifest declares and answers before it resumes.
        public void RequestPermissions(string[] permissions, int requestCode) => AndroidStandIn.Phone.Post(() =>
        {
            var resumed = Resumed;
            if (resumed) PerformPause();
            OnRequestPermissionsResult(requestCode, permissions, AndroidStandIn.Phone.Request(permissions));
            if (resumed) PerformResume();
        });

        internal void Attach(Intent intent) { Intent = intent; BaseContext = Android.App.Application.Context; }
        /// <summary>
        /// savedInstanceState is always null here, unlike Android, which passes the saved Bundle
        /// when an activity is recreated.
        /// </summary>
        internal void PerformCreate() => OnCreate(null);
        internal void PerformStart() { OnStart(); Started = true; }
        internal void PerformResume() { OnResume(); Resumed = true; }
        internal void PerformPause() { Resumed = false; OnPause(); }
        internal void PerformStop() { Started = false; OnStop(); }
        internal void PerformDestroy() { IsDestroyed = true; OnDestroy(); }
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }
}

namespace Android.Views
{
    public partial class ContextThemeWrapper : Android.Content.ContextWrapper { }
}
