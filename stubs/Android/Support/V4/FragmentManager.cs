// Stand-in for the Android Support Library v4 (Android.Support.V4.App.FragmentManager, FragmentTransaction,
// FragmentActivity): transactions run when committed (synchronously, as CommitNow), moving each fragment to its
// host's state: while the host activity is created its fragments get their views; they start and resume with it.
// Replace removes the container's fragments; a transaction added to the back stack is reversed by PopBackStack
// (FragmentActivity.OnBackPressed pops before finishing). Transactions and pops run on the host's main thread (a
// commit from another thread waits for it); the list of fragments is locked, so Fragments can be read from any thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class FragmentActivity : Activity
    {
        private FragmentManager _fragmentManager;

        public FragmentActivity()
        {
        }

        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public FragmentManager SupportFragmentManager => _fragmentManager ??= new FragmentManager(this);

        public override void OnBackPressed()
        {
            if (_fragmentManager != null && _fragmentManager.PopBackStackImmediate())
            {
                return;
            }

            base.OnBackPressed();
        }

        internal override void DispatchFragments(ActivityState state)
        {
            _fragmentManager?.MoveAll(FragmentManager.StateFor(state));
        }
    }

    public interface IBackStackEntry : IJavaObject
    {
        int Id { get; }

        string Name { get; }
    }

    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        private readonly FragmentActivity _hostActivity;
        private readonly List<Fragment> _active = new List<Fragment>();
        private readonly List<FragmentTransaction> _backStack = new List<FragmentTransaction>();
        private int _nextIndex;

        internal FragmentManager(FragmentActivity host)
        {
            _hostActivity = host;
        }

        public event EventHandler BackStackChanged;

        public IList<Fragment> Fragments
        {
            get
            {
                lock (_active)
                {
                    return _active.Where(f => !f.IsDetached).ToList();
                }
            }
        }

        public int BackStackEntryCount => _backStack.Count;

        public bool IsDestroyed => _hostActivity?.IsDestroyed ?? false;

        private FragmentState HostState => StateFor(_hostActivity.State);

        // The state an activity's fragments are moved to while it is in the given state.
        internal static FragmentState StateFor(ActivityState state)
        {
            switch (state)
            {
                case ActivityState.Created:
                case ActivityState.Stopped:
                    return FragmentState.ActivityCreated;
                case ActivityState.Started:
                    return FragmentState.Started;
                case ActivityState.Resumed:
                    return FragmentState.Resumed;
                default:
                    return FragmentState.Initializing;
            }
        }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentById(int id) => Active().LastOrDefault(f => f.Id == id && !f.IsDetached);

        public Fragment FindFragmentByTag(string tag) => tag == null ? null : Active().LastOrDefault(f => f.Tag == tag);

        public IBackStackEntry GetBackStackEntryAt(int index) => _backStack[index];

        /// <summary>
        /// Always false in this stub, because every commit has already run by the time it returns;
        /// Android's ExecutePendingTransactions runs the transactions still queued and returns true
        /// when there were any.
        /// </summary>
        public bool ExecutePendingTransactions() => false;

        /// <summary>
        /// Pops at once in this stub; Android's PopBackStack only queues the pop, which runs later
        /// on the main thread.
        /// </summary>
        public void PopBackStack() => PopBackStackImmediate();

        public void PopBackStack(string name, int flags) => PopBackStackImmediate(name, flags);

        public void PopBackStack(int id, int flags) => PopBackStackImmediate(id, flags);

        public bool PopBackStackImmediate() => PopWhile(_ => true, 1);

        // Pops down to the named entry (and the entry itself with PopBackStackInclusive); a null name pops one.
        public bool PopBackStackImmediate(string name, int flags)
        {
            if (name == null)
            {
                return (flags & PopBackStackInclusive) != 0 ? PopWhile(_ => true, int.MaxValue) : PopBackStackImmediate();
            }

            return PopTo(e => e.Name == name, flags);
        }

        public bool PopBackStackImmediate(int id, int flags) => PopTo(e => e.Id == id, flags);

        internal void Execute(FragmentTransaction transaction)
        {
            Device.RunNow(_hostActivity, () =>
            {
                transaction.RunForward();
                if (transaction.AddedToBackStack)
                {
                    transaction.Id = _nextIndex++;
                    _backStack.Add(transaction);
                    BackStackChanged?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        internal void AddFragment(Fragment fragment, int containerId, ViewGroup container, string tag)
        {
            if (fragment.FragmentManager != null && fragment.FragmentManager != this)
            {
                throw new InvalidOperationException($"Fragment {fragment.GetType().Name} is already added to another FragmentManager.");
            }

            fragment.Id = containerId;
            fragment.Tag = tag ?? fragment.Tag;
            fragment.Container = container;
            fragment.IsRemoving = false;
            fragment.IsDetached = false;
            lock (_active)
            {
                if (!_active.Contains(fragment))
                {
                    _active.Add(fragment);
                }
            }

            MoveToState(fragment, HostState);
        }

        // Removes a fragment; one kept for the back stack keeps its instance but loses its view.
        internal void RemoveFragment(Fragment fragment, bool keepForBackStack)
        {
            lock (_active)
            {
                if (!_active.Remove(fragment))
                {
                    return;
                }
            }

            fragment.IsRemoving = true;
            MoveToState(fragment, keepForBackStack ? FragmentState.Created : FragmentState.Initializing);
        }

        internal void DetachFragment(Fragment fragment)
        {
            fragment.IsDetached = true;
            MoveToState(fragment, FragmentState.Created);
        }

        internal void AttachFragment(Fragment fragment)
        {
            fragment.IsDetached = false;
            MoveToState(fragment, HostState);
        }

        internal void SetHidden(Fragment fragment, bool hidden)
        {
            if (fragment.IsHidden == hidden)
            {
                return;
            }

            fragment.IsHidden = hidden;
            if (fragment.View != null)
            {
                fragment.View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }

            fragment.OnHiddenChanged(hidden);
        }

        internal IEnumerable<Fragment> InContainer(int containerId) => Active().Where(f => f.Id == containerId).ToList();

        internal void MoveAll(FragmentState target)
        {
            var fragments = target > FragmentState.Initializing ? Active().Where(f => !f.IsDetached).ToList() : Active();
            if (target < FragmentState.Resumed)
            {
                fragments.Reverse();
            }

            foreach (var fragment in fragments)
            {
                MoveToState(fragment, target);
            }
        }

        private List<Fragment> Active()
        {
            lock (_active)
            {
                return _active.ToList();
            }
        }

        private void MoveToState(Fragment f, FragmentState target)
        {
            if (target > FragmentState.Created && f.IsDetached)
            {
                target = FragmentState.Created;
            }

            if (f.State < target)
            {
                MoveUp(f, target);
            }
            else if (f.State > target)
            {
                MoveDown(f, target);
            }
        }

        private void MoveUp(Fragment f, FragmentState target)
        {
            if (f.State == FragmentState.Initializing)
            {
                f.FragmentManager = this;
                f.Activity = _hostActivity;
                f.OnAttach((Context)_hostActivity);
                // This stub passes null for every saved-state Bundle and never restores fragments,
                // while Android passes the saved state when it recreates them.
                f.OnCreate(null);
                f.State = FragmentState.Created;
            }

            if (target >= FragmentState.ActivityCreated && f.State == FragmentState.Created)
            {
                var container = f.Container ?? (f.Id != 0 ? FindContainer(f.Id, f) : null);
                f.Container = container;
                var view = f.OnCreateView(LayoutInflater.From(_hostActivity), container, null);
                f.View = view;
                if (view != null)
                {
                    if (container != null)
                    {
                        container.AddView(view);
                    }

                    if (f.IsHidden)
                    {
                        view.Visibility = ViewStates.Gone;
                    }

                    f.OnViewCreated(view, null);
                }

                f.OnActivityCreated(null);
                f.State = FragmentState.ActivityCreated;
                f.AfterActivityCreated();
            }

            if (target >= FragmentState.Started && f.State == FragmentState.ActivityCreated)
            {
                f.OnStart();
                f.State = FragmentState.Started;
                f.AfterStart();
            }

            if (target >= FragmentState.Resumed && f.State == FragmentState.Started)
            {
                f.OnResume();
                f.State = FragmentState.Resumed;
            }
        }

        private void MoveDown(Fragment f, FragmentState target)
        {
            if (f.State == FragmentState.Resumed && target < FragmentState.Resumed)
            {
                f.OnPause();
                f.State = FragmentState.Started;
            }

            if (f.State == FragmentState.Started && target < FragmentState.Started)
            {
                f.OnStop();
                f.State = FragmentState.ActivityCreated;
            }

            if (f.State == FragmentState.ActivityCreated && target < FragmentState.ActivityCreated)
            {
                f.BeforeDestroyView();
                f.OnDestroyView();
                if (f.View != null && f.View.Parent is ViewGroup parent)
                {
                    parent.RemoveView(f.View);
                }

                f.View = null;
                f.State = FragmentState.Created;
            }

            if (f.State == FragmentState.Created && target < FragmentState.Created)
            {
                f.OnDestroy();
                f.OnDetach();
                f.State = FragmentState.Initializing;
                f.FragmentManager = null;
                f.Activity = null;
                f.Container = null;
            }
        }

        private ViewGroup FindContainer(int id, Fragment fragment)
        {
            var view = _hostActivity.FindViewById(id);
            return view as ViewGroup ?? throw new ArgumentException(
                $"No view found for id 0x{id:x} for fragment {fragment.GetType().Name}");
        }

        private bool PopWhile(Func<FragmentTransaction, bool> condition, int max)
        {
            var popped = false;
            Device.RunNow(_hostActivity, () =>
            {
                while (max-- > 0 && _backStack.Count > 0 && condition(_backStack[_backStack.Count - 1]))
                {
                    var transaction = _backStack[_backStack.Count - 1];
                    _backStack.RemoveAt(_backStack.Count - 1);
                    transaction.RunBackward();
                    popped = true;
                }

                if (popped)
                {
                    BackStackChanged?.Invoke(this, EventArgs.Empty);
                }
            });
            return popped;
        }

        private bool PopTo(Func<FragmentTransaction, bool> match, int flags)
        {
            var index = _backStack.FindLastIndex(e => match(e));
            if (index < 0)
            {
                return false;
            }

            var keep = (flags & PopBackStackInclusive) != 0 ? index : index + 1;
            return PopWhile(_ => true, _backStack.Count - keep);
        }
    }

    public class FragmentTransaction : Java.Lang.Object, IBackStackEntry
    {
        private readonly FragmentManager _manager;
        private readonly List<Op> _ops = new List<Op>();
        private bool _committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            _manager = manager;
        }

        public int Id { get; internal set; } = -1;

        public string Name { get; private set; }

        public bool IsEmpty => _ops.Count == 0;

        internal bool AddedToBackStack { get; private set; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Queue(OpKind.Add, fragment, containerViewId, tag);

        public FragmentTransaction Add(Fragment fragment, string tag) => Queue(OpKind.Add, fragment, 0, tag);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Queue(OpKind.Replace, fragment, containerViewId, tag);

        public FragmentTransaction Remove(Fragment fragment) => Queue(OpKind.Remove, fragment, 0, null);

        public FragmentTransaction Hide(Fragment fragment) => Queue(OpKind.Hide, fragment, 0, null);

        public FragmentTransaction Show(Fragment fragment) => Queue(OpKind.Show, fragment, 0, null);

        public FragmentTransaction Detach(Fragment fragment) => Queue(OpKind.Detach, fragment, 0, null);

        public FragmentTransaction Attach(Fragment fragment) => Queue(OpKind.Attach, fragment, 0, null);

        public FragmentTransaction AddToBackStack(string name)
        {
            AddedToBackStack = true;
            Name = name;
            return this;
        }

        /// <summary>
        /// Both overloads ignore their animation resources in this stub, unlike Android, which
        /// plays them when the transaction runs or is popped.
        /// </summary>
        public FragmentTransaction SetCustomAnimations(int enter, int exit) => this;

        public FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;

        /// <summary>
        /// Runs the transaction before returning in this stub; Android's Commit schedules it for
        /// later on the main thread and throws if called after the host saved its state, a check
        /// this stub never makes, so the AllowingStateLoss variants act the same as Commit here.
        /// </summary>
        public int Commit()
        {
            if (_committed)
            {
                throw new InvalidOperationException("commit already called");
            }

            _committed = true;
            _manager.Execute(this);
            return Id;
        }

        public int CommitAllowingStateLoss() => Commit();

        public void CommitNow() => Commit();

        public void CommitNowAllowingStateLoss() => Commit();

        // Adds into a given container view (used by the pager adapters, whose pager may not be on screen yet).
        internal FragmentTransaction AddInto(ViewGroup container, Fragment fragment, string tag)
        {
            _ops.Add(new Op(OpKind.Add, fragment, container.Id, tag) { Container = container });
            return this;
        }

        internal void RunForward()
        {
            foreach (var op in _ops)
            {
                switch (op.Kind)
                {
                    case OpKind.Replace:
                        foreach (var old in _manager.InContainer(op.ContainerId))
                        {
                            if (old != op.Fragment)
                            {
                                op.Removed.Add(old);
                                _manager.RemoveFragment(old, AddedToBackStack);
                            }
                        }

                        _manager.AddFragment(op.Fragment, op.ContainerId, null, op.Tag);
                        break;
                    case OpKind.Add:
                        _manager.AddFragment(op.Fragment, op.ContainerId, op.Container, op.Tag);
                        break;
                    case OpKind.Remove:
                        _manager.RemoveFragment(op.Fragment, AddedToBackStack);
                        break;
                    case OpKind.Hide:
                        _manager.SetHidden(op.Fragment, true);
                        break;
                    case OpKind.Show:
                        _manager.SetHidden(op.Fragment, false);
                        break;
                    case OpKind.Detach:
                        _manager.DetachFragment(op.Fragment);
                        break;
                    case OpKind.Attach:
                        _manager.AttachFragment(op.Fragment);
                        break;
                }
            }
        }

        internal void RunBackward()
        {
            for (var i = _ops.Count - 1; i >= 0; i--)
            {
                var op = _ops[i];
                switch (op.Kind)
                {
                    case OpKind.Replace:
                        _manager.RemoveFragment(op.Fragment, false);
                        foreach (var old in op.Removed)
                        {
                            _manager.AddFragment(old, old.Id, null, old.Tag);
                        }

                        break;
                    case OpKind.Add:
                        _manager.RemoveFragment(op.Fragment, false);
                        break;
                    case OpKind.Remove:
                        _manager.AddFragment(op.Fragment, op.Fragment.Id, null, op.Fragment.Tag);
                        break;
                    case OpKind.Hide:
                        _manager.SetHidden(op.Fragment, false);
                        break;
                    case OpKind.Show:
                        _manager.SetHidden(op.Fragment, true);
                        break;
                    case OpKind.Detach:
                        _manager.AttachFragment(op.Fragment);
                        break;
                    case OpKind.Attach:
                        _manager.DetachFragment(op.Fragment);
                        break;
                }
            }
        }

        private FragmentTransaction Queue(OpKind kind, Fragment fragment, int containerId, string tag)
        {
            _ops.Add(new Op(kind, fragment ?? throw new ArgumentNullException(nameof(fragment)), containerId, tag));
            return this;
        }

        private enum OpKind
        {
            Add,
            Replace,
            Remove,
            Hide,
            Show,
            Detach,
            Attach,
        }

        private sealed class Op
        {
            public Op(OpKind kind, Fragment fragment, int containerId, string tag)
            {
                Kind = kind;
                Fragment = fragment;
                ContainerId = containerId;
                Tag = tag;
            }

            public OpKind Kind { get; }

            public Fragment Fragment { get; }

            public int ContainerId { get; }

            public string Tag { get; }

            public ViewGroup Container { get; set; }

            public List<Fragment> Removed { get; } = new List<Fragment>();
        }
    }
}
