// Stands in for AndroidX.Fragment.App (fragments and their lifecycle, transactions and results, DialogFragment, FragmentActivity) and ILifecycleOwner.
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Lifecycle;

namespace AndroidX.Lifecycle
{
    public partial interface ILifecycleOwner { }
}

namespace AndroidX.Fragment.App
{
    public partial class Fragment : Java.Lang.Object, ILifecycleOwner
    {
        FragmentManager? _child;

        // 0 none, 1 created, 2 view created, 3 started, 4 resumed.
        internal int State { get; private set; }
        internal int ContainerId { get; set; }
        internal FragmentManager? Manager { get; set; }

        public string? Tag { get; internal set; }
        public Bundle? Arguments { get; set; }
        public View? View { get; private set; }
        public FragmentActivity? Activity => Manager?.HostActivity;
        public Context? Context => Activity;
        public Android.Content.Res.Resources Resources => RequireContext().Resources!;
        public FragmentManager ParentFragmentManager => Manager ?? throw new Java.Lang.Exception($"Fragment {this} not associated with a fragment manager.");
        public FragmentManager ChildFragmentManager => _child ??= new FragmentManager(null, this);
        public FragmentActivity RequireActivity() => Activity ?? throw new Java.Lang.Exception($"Fragment {this} not attached to an activity.");
        public Context RequireContext() => RequireActivity();

        public virtual void OnCreate(Bundle? savedInstanceState) { }
        public virtual View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle? savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent? data) { }

        public void StartActivityForResult(Intent intent, int requestCode) => RequireActivity().StartActivityForResult(this, intent, requestCode);
        public AndroidX.Activity.Result.ActivityResultLauncher RegisterForActivityResult(AndroidX.Activity.Result.Contract.ActivityResultContract contract, AndroidX.Activity.Result.IActivityResultCallback callback) => new(contract, callback);

        // Walks the lifecycle up or down to the given state, taking the child fragments along.
        internal void MoveTo(int target)
        {
            while (State < target)
            {
                switch (State + 1)
                {
                    // Every lifecycle call gets a null saved state here; AndroidX passes the saved
                    // Bundle when the fragment is recreated.
                    case 1: OnCreate(null); break;
                    case 2: CreateView(); break;
                    case 3: OnStart(); break;
                    case 4: OnResume(); break;
                }
                State++;
                if (State == 3) Manager?.DeliverResults();
                _child?.Dispatch(State);
            }
            while (State > target)
            {
                _child?.Dispatch(State - 1);
                switch (State)
                {
                    case 4: OnPause(); break;
                    case 3: OnStop(); break;
                    case 2: DestroyView(); break;
                    case 1: OnDestroy(); break;
                }
                State--;
            }
        }

        internal virtual void CreateView()
        {
            var container = ContainerId == 0 ? null : Manager!.FindContainer(ContainerId);
            View = OnCreateView(LayoutInflater.From(Context)!, container, null);
            if (View is null) return;
            container?.AddView(View);
            OnViewCreated(View, null);
        }

        internal virtual void DestroyView()
        {
            OnDestroyView();
            (View?.Parent as ViewGroup)?.RemoveView(View);
            View = null;
        }
    }

    public partial class FragmentActivity : Android.App.Activity, ILifecycleOwner
    {
        FragmentManager? _fragments;
        /// <summary>
        /// Keyed by request code alone, so a second fragment using the same code replaces the
        /// first; AndroidX keeps fragments' requests apart.
        /// </summary>
        readonly Dictionary<int, Fragment> _resultFragments = new();

        public FragmentManager SupportFragmentManager => _fragments ??= new FragmentManager(this, null);

        internal void StartActivityForResult(Fragment fragment, Intent intent, int requestCode)
        {
            _resultFragments[requestCode] = fragment;
            StartActivityForResult(intent, requestCode);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent? data)
        {
            if (_resultFragments.Remove(requestCode, out var fragment)) fragment.OnActivityResult(requestCode, (int)resultCode, data);
            else base.OnActivityResult(requestCode, resultCode, data);
        }

        // As FragmentActivity does: fragments are created with the activity, get their views and run pending transactions when it starts.
        protected override void OnCreate(Bundle? savedInstanceState) { base.OnCreate(savedInstanceState); SupportFragmentManager.Dispatch(1); }
        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.Dispatch(2);
            SupportFragmentManager.ExecutePendingTransactions();
            SupportFragmentManager.Dispatch(3);
        }
        protected override void OnResume() { base.OnResume(); SupportFragmentManager.Dispatch(4); }
        protected override void OnPause() { SupportFragmentManager.Dispatch(3); base.OnPause(); }
        protected override void OnStop() { SupportFragmentManager.Dispatch(2); base.OnStop(); }
        protected override void OnDestroy() { SupportFragmentManager.Dispatch(0); base.OnDestroy(); }
    }

    public partial class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity? _host;
        readonly Fragment? _parent;
        readonly List<Fragment> _added = new();
        readonly List<FragmentTransaction> _pending = new();
        readonly Dictionary<string, Bundle> _results = new();
        readonly Dictionary<string, (ILifecycleOwner Owner, IFragmentResultListener Listener)> _listeners = new();

        internal FragmentManager(FragmentActivity? host, Fragment? parent) { _host = host; _parent = parent; State = parent?.State ?? 0; }
        internal FragmentActivity? HostActivity => _host ?? _parent?.Activity;
        internal int State { get; private set; }
        public bool IsStateSaved { get; private set; }

        public FragmentTransaction BeginTransaction() => new(this);
        public Fragment? FindFragmentById(int id) => _added.LastOrDefault(f => f.ContainerId == id);
        public Fragment? FindFragmentByTag(string? tag) => tag is null ? null : _added.LastOrDefault(f => f.Tag == tag);

        // Commit runs the transaction later on the main thread, as on Android; this runs what is waiting now.
        public bool ExecutePendingTransactions()
        {
            bool ran = false;
            while (true)
            {
                FragmentTransaction next;
                lock (_pending)
                {
                    if (_pending.Count == 0) return ran;
                    next = _pending[0];
                    _pending.RemoveAt(0);
                }
                next.Run();
                ran = true;
            }
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            lock (_pending) _pending.Add(transaction);
            new Handler(Looper.MainLooper!).Post(() => ExecutePendingTransactions());
        }

        internal void Add(Fragment fragment, int containerId, string? tag)
        {
            fragment.Manager = this;
            fragment.ContainerId = containerId;
            // A new tag silently replaces an old one here; AndroidX throws when a fragment that
            // already has one tag is added with another.
            fragment.Tag = tag ?? fragment.Tag;
            // Adding a fragment already in the list puts it in twice; AndroidX throws instead.
            _added.Add(fragment);
            fragment.MoveTo(State);
        }

        internal void Remove(Fragment fragment) { if (_added.Remove(fragment)) fragment.MoveTo(0); }

        internal void Replace(int containerId, Fragment fragment)
        {
            foreach (var old in _added.Where(f => f.ContainerId == containerId).ToList()) Remove(old);
            Add(fragment, containerId, null);
        }

        internal ViewGroup FindContainer(int id) =>
            (_parent is not null ? _parent.View?.FindViewById(id) : _host?.FindViewById(id)) as ViewGroup
            ?? throw new Java.Lang.Exception($"No view found for id 0x{id:x} ({AndroidStandIn.ViewResources.Name(id)}) for fragment");

        internal void Dispatch(int state)
        {
            if (state <= 2 && State > 2) IsStateSaved = true;
            else if (state > 2) IsStateSaved = false;
            State = state;
            foreach (var fragment in _added.ToList()) fragment.MoveTo(state);
            DeliverResults();
        }

        public void SetFragmentResult(string requestKey, Bundle result) { _results[requestKey] = result; DeliverResults(); }

        public void SetFragmentResultListener(string requestKey, ILifecycleOwner lifecycleOwner, IFragmentResultListener listener)
        {
            // The listener stays registered here after its owner is destroyed; AndroidX removes it
            // when the owner's lifecycle reaches destroyed.
            _listeners[requestKey] = (lifecycleOwner, listener);
            DeliverResults();
        }

        // As AndroidX: a result waits until a listener for its key is there and the listener's owner is started.
        internal void DeliverResults()
        {
            foreach (var (key, result) in _results.ToList())
            {
                if (!_listeners.TryGetValue(key, out var l)) continue;
                var started = l.Owner is Fragment f ? f.State >= 3 : l.Owner is FragmentActivity a && a.SupportFragmentManager.State >= 3;
                if (!started) continue;
                _results.Remove(key);
                l.Listener.OnFragmentResult(key, result);
            }
        }
    }

    public partial class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager _manager;
        readonly List<System.Action> _ops = new();

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        public FragmentTransaction Add(Fragment fragment, string? tag) { _ops.Add(() => _manager.Add(fragment, 0, tag)); return this; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { _ops.Add(() => _manager.Replace(containerViewId, fragment)); return this; }
        public FragmentTransaction Remove(Fragment fragment) { _ops.Add(() => _manager.Remove(fragment)); return this; }
        /// <summary>
        /// Ignored here: nothing is put on a back stack, so going back does not undo the
        /// transaction as in AndroidX.
        /// </summary>
        public FragmentTransaction AddToBackStack(string? name) => this;
        /// <summary>
        /// Never throws after the state is saved here, unlike AndroidX's commit, so Commit and
        /// CommitAllowingStateLoss behave alike.
        /// </summary>
        public int Commit() { _manager.Enqueue(this); return -1; }
        public int CommitAllowingStateLoss() => Commit();
        public void CommitNow() => Run();

        internal void Run() { foreach (var op in _ops) op(); }
    }

    // Show adds it; its Dialog is made before OnCreateView, shows the view and is shown when the fragment starts; dismissing removes it.
    public partial class DialogFragment : Fragment
    {
        public const int StyleNormal = 0;
        bool _dismissed;
        bool _cancelable = true;
        int _theme;

        public Android.App.Dialog? Dialog { get; private set; }
        public bool Cancelable { get => _cancelable; set { _cancelable = value; Dialog?.SetCancelable(value); } }
        /// <summary>
        /// The style argument is ignored; only the theme reaches OnCreateDialog, whereas AndroidX
        /// also applies the style, such as dropping the title.
        /// </summary>
        public void SetStyle(int style, int theme) => _theme = theme;
        public Android.App.Dialog RequireDialog() => Dialog ?? throw new Java.Lang.Exception($"DialogFragment {this} does not have a Dialog.");
        public virtual Android.App.Dialog OnCreateDialog(Bundle? savedInstanceState) => new(RequireContext(), _theme);

        public void Show(FragmentManager manager, string? tag)
        {
            _dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }
        public void Dismiss() => DismissInternal();
        public void DismissAllowingStateLoss() => DismissInternal();
        public virtual void OnCancel(IDialogInterface? dialog) { }
        public virtual void OnDismiss(IDialogInterface? dialog) => DismissInternal();

        void DismissInternal()
        {
            if (_dismissed) return;
            _dismissed = true;
            Dialog?.Dismiss();
            Manager?.BeginTransaction().Remove(this).CommitAllowingStateLoss();
        }

        internal override void CreateView()
        {
            var dialog = Dialog = OnCreateDialog(null);
            dialog.Label = GetType().Name;
            dialog.SetCancelable(_cancelable);
            dialog.CancelEvent += (_, _) => OnCancel(dialog);
            dialog.DismissEvent += (_, _) => OnDismiss(dialog);
            base.CreateView();
            if (View is not null) dialog.SetContentView(View);
        }

        public override void OnStart() { base.OnStart(); Dialog?.Show(); }

        internal override void DestroyView()
        {
            _dismissed = true;
            Dialog?.Dismiss();
            base.DestroyView();
            Dialog = null;
        }
    }

    public partial interface IFragmentResultListener
    {
        void OnFragmentResult(string requestKey, Bundle result);
    }
}
