// Stands in for Android.Gms.Tasks: a Play services Task whose success/failure listeners run on the main looper, and its TaskCompletionSource.
namespace Android.Gms.Tasks
{
    public partial interface IOnSuccessListener { void OnSuccess(Java.Lang.Object result); }
    public partial interface IOnFailureListener { void OnFailure(Java.Lang.Exception e); }
    public abstract partial class CancellationToken : Java.Lang.Object { }

    public partial class Task : Java.Lang.Object
    {
        readonly List<System.Action> _whenComplete = new();
        public bool IsComplete { get; private set; }
        public bool IsSuccessful => IsComplete && Exception is null;
        public Java.Lang.Object? Result { get; private set; }
        public Java.Lang.Exception? Exception { get; private set; }

        public Task AddOnSuccessListener(IOnSuccessListener listener) => WhenComplete(() => { if (IsSuccessful) listener.OnSuccess(Result!); }, true);
        public Task AddOnFailureListener(IOnFailureListener listener) => WhenComplete(() => { if (Exception is { } e) listener.OnFailure(e); }, true);

        // Runs the action once the task completes: posted to the main looper (listeners), or at once on the completing thread.
        internal Task WhenComplete(System.Action action, bool onMainLooper)
        {
            System.Action run = onMainLooper ? () => new Android.OS.Handler(Android.OS.Looper.MainLooper!).Post(action) : action;
            lock (_whenComplete) if (!IsComplete) { _whenComplete.Add(run); return this; }
            run();
            return this;
        }

        internal bool Complete(Java.Lang.Object? result, Java.Lang.Exception? exception)
        {
            lock (_whenComplete)
            {
                if (IsComplete) return false;
                (Result, Exception, IsComplete) = (result, exception, true);
            }
            foreach (var run in _whenComplete) run();
            _whenComplete.Clear();
            return true;
        }
    }

    public partial class TaskCompletionSource : Java.Lang.Object
    {
        public Task Task { get; } = new();
        /// <summary>
        /// A second SetResult or SetException is ignored here, while the real TaskCompletionSource
        /// throws an IllegalStateException once its task is complete.
        /// </summary>
        public void SetResult(Java.Lang.Object? result) => Task.Complete(result, null);
        public void SetException(Java.Lang.Exception exception) => Task.Complete(null, exception);
    }
}

namespace Android.Gms.Extensions
{
    public static partial class TasksExtensions
    {
        // Awaits a Play services Task, as the binding's AsAsync does.
        public static System.Threading.Tasks.Task<TResult> AsAsync<TResult>(this Android.Gms.Tasks.Task task) where TResult : Java.Lang.Object
        {
            var source = new System.Threading.Tasks.TaskCompletionSource<TResult>();
            task.WhenComplete(() => { if (task.Exception is { } e) source.SetException(e); else source.SetResult((TResult)task.Result!); }, false);
            return source.Task;
        }
    }
}
