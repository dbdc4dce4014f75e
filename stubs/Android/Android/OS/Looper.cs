// Stands in for Android.OS Looper, Handler and SystemClock: one main queue with its own clock, run by the host's thread.
namespace Android.OS
{
    public partial class Looper : Java.Lang.Object
    {
        sealed record Message(Handler Handler, System.Action Action, long DueMillis, long Seq);
        readonly List<Message> _queue = new();
        long _seq;

        public static Looper? MainLooper { get; } = new();
        public static System.Threading.Thread? MainThread { get; set; }
        public static bool IsMainThread => MainThread is null || System.Threading.Thread.CurrentThread == MainThread;
        public static Looper? MyLooper() => IsMainThread ? MainLooper : null;

        // The main thread's clock (SystemClock.UptimeMillis); the host's `wait` moves it forward.
        public long NowMillis { get; private set; } = 1_000_000;

        internal void Enqueue(Handler h, System.Action a, long delay)
        {
            lock (_queue) _queue.Add(new Message(h, a, NowMillis + System.Math.Max(0, delay), _seq++));
        }
        internal void Remove(Handler h, System.Action? a)
        {
            lock (_queue) _queue.RemoveAll(m => m.Handler == h && (a is null || m.Action == a));
        }
        public int PendingCount { get { lock (_queue) return _queue.Count; } }

        // Runs every callback that is due now; returns how many ran.
        public int RunDue()
        {
            int ran = 0;
            while (true)
            {
                Message? next;
                lock (_queue)
                {
                    next = _queue.Where(m => m.DueMillis <= NowMillis).OrderBy(m => m.DueMillis).ThenBy(m => m.Seq).FirstOrDefault();
                    if (next is null) return ran;
                    _queue.Remove(next);
                }
                next.Action();
                ran++;
            }
        }

        // Lets time pass on the main clock, running each delayed callback when it falls due.
        public void Advance(long millis)
        {
            long target = NowMillis + millis;
            while (true)
            {
                RunDue();
                long? due;
                lock (_queue) due = _queue.Where(m => m.DueMillis <= target).Select(m => (long?)m.DueMillis).Min();
                if (due is null) break;
                NowMillis = System.Math.Max(NowMillis, due.Value);
            }
            NowMillis = target;
            RunDue();
        }
    }

    public partial class Handler : Java.Lang.Object
    {
        readonly Looper _looper;
        public Handler() : this(Looper.MainLooper!) { }
        public Handler(Looper looper) { _looper = looper; }
        public Looper Looper => _looper;
        public bool Post(System.Action action) { _looper.Enqueue(this, action, 0); return true; }
        public bool PostDelayed(System.Action action, long delayMillis) { _looper.Enqueue(this, action, delayMillis); return true; }
        public void RemoveCallbacks(System.Action action) => _looper.Remove(this, action);
        /// <summary>
        /// The token is ignored, so every callback of this handler is removed, whereas the real
        /// call removes only the matching ones when the token is not null.
        /// </summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object? token) => _looper.Remove(this, null);
    }

    public static partial class SystemClock
    {
        /// <summary>
        /// Both clocks read the same main clock, so no deep-sleep time separates them as it does on
        /// a device.
        /// </summary>
        public static long ElapsedRealtime() => Looper.MainLooper!.NowMillis;
        public static long UptimeMillis() => Looper.MainLooper!.NowMillis;
    }
}
