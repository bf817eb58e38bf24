// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Presenters.MvxAndroidViewPresenter): shows view models with
// the activities and support fragments of the view assemblies (see MvxAndroidViewsContainer for the matching).
// - Activity: an Intent for the view type, started from the current top activity (else from the application
//   context with NewTask); a view model instance travels as an IMvxChildViewModelCache key in the Intent (the
//   activity takes it in OnCreate; without one it loads its view model through IoC). "__CLEAR_STACK__" in the
//   request's PresentationValues adds ClearTask|NewTask.
// - Fragment, per its [MvxFragmentPresentation]: when the current activity is a FragmentActivity showing the host
//   view model type, the fragment (ViewModel = the request's instance) replaces the container FragmentContentId in
//   its SupportFragmentManager (tag = fragment type name, back stack entry of that name with AddToBackStack; pops
//   per MvxPopBackStack first). Otherwise the presenter first shows the host view model (a new host activity that
//   loads its view model through IoC; the fragment request's PresentationValues go with it) and keeps the fragment
//   request until the device reports that host activity created (Device.ActivityCreated, i.e. after its OnCreate
//   has set its layout); further fragments for a host already being started wait for the same activity.
// - Close(viewModel): finishes the activity showing it, or pops/removes the fragment showing it; false if none.
// - ChangePresentation (base class): MvxClosePresentationHint -> Close; other hints -> handlers added with
//   AddPresentationHintHandler (none by default -> false).
// - A view model with no view: MvxException naming it and the assemblies searched.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using MvvmCross.Exceptions;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentActivity = Android.Support.V4.App.FragmentActivity;
using FragmentManager = Android.Support.V4.App.FragmentManager;

namespace MvvmCross.Platforms.Android.Presenters
{
    public class MvxAndroidViewPresenter : MvxViewPresenter
    {
        public const string ClearStackKey = "__CLEAR_STACK__";

        private readonly List<PendingFragment> _pendingFragments = new List<PendingFragment>();
        private readonly HashSet<Type> _hostsStarting = new HashSet<Type>();

        static MvxAndroidViewPresenter()
        {
            Device.ActivityCreated += OnDeviceActivityCreated;
        }

        public MvxAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies)
        {
            ViewsContainer = new MvxAndroidViewsContainer(androidViewAssemblies);
        }

        public MvxAndroidViewsContainer ViewsContainer { get; }

        protected virtual Activity CurrentActivity
            => Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve(out global::MvvmCross.Platforms.Android.IMvxAndroidCurrentTopActivity top)
                ? top.Activity
                : Device.CurrentActivity;

        public override Task<bool> Show(MvxViewModelRequest request)
        {
            var viewType = ViewsContainer.GetViewType(request.ViewModelType)
                ?? throw new MvxException(
                    $"No view found for view model {request.ViewModelType?.FullName}: no activity or fragment showing it in "
                    + string.Join(", ", ViewsContainer.ViewAssemblies.Select(a => a.GetName().Name)));
            if (typeof(Fragment).IsAssignableFrom(viewType))
            {
                return Task.FromResult(ShowFragment(viewType, request));
            }
            return Task.FromResult(ShowActivity(viewType, request));
        }

        public override Task<bool> Close(IMvxViewModel viewModel)
        {
            if (viewModel == null)
            {
                return Task.FromResult(false);
            }
            var activities = Device.Activities.Reverse().ToList();
            var activity = activities.FirstOrDefault(a => a is IMvxView view && ReferenceEquals(view.ViewModel, viewModel));
            if (activity != null)
            {
                activity.Finish();
                return Task.FromResult(true);
            }
            foreach (var host in activities.OfType<FragmentActivity>())
            {
                var fragment = host.SupportFragmentManager.Fragments
                    .LastOrDefault(f => f is IMvxView view && ReferenceEquals(view.ViewModel, viewModel));
                if (fragment != null)
                {
                    CloseFragment(fragment);
                    return Task.FromResult(true);
                }
            }
            return Task.FromResult(false);
        }

        protected virtual bool ShowActivity(Type viewType, MvxViewModelRequest request)
        {
            var from = CurrentActivity;
            var context = (Context)from ?? Application.Context
                ?? throw new MvxException($"Cannot show {viewType.Name}: no activity and no application context");
            var intent = new Intent(context, viewType);
            if (from == null)
            {
                intent.AddFlags(ActivityFlags.NewTask);
            }
            if (request.PresentationValues != null && request.PresentationValues.ContainsKey(ClearStackKey))
            {
                intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
            }
            if (request is MvxViewModelInstanceRequest instanceRequest && instanceRequest.ViewModelInstance != null)
            {
                var cache = Mvx.IoCProvider.Resolve<IMvxChildViewModelCache>();
                intent.PutExtra(MvxAndroidViewHelper.ViewModelKeyExtra, cache.Cache(instanceRequest.ViewModelInstance));
            }
            context.StartActivity(intent);
            return true;
        }

        protected virtual bool ShowFragment(Type viewType, MvxViewModelRequest request)
        {
            var attribute = viewType.GetCustomAttribute<MvxFragmentPresentationAttribute>(true) ?? new MvxFragmentPresentationAttribute();
            var hostType = attribute.ActivityHostViewModelType;
            if (CurrentActivity is FragmentActivity current && IsHost(current, hostType))
            {
                ShowFragmentIn(current, viewType, request, attribute);
                return true;
            }
            if (hostType == null)
            {
                throw new MvxException(
                    $"Cannot show fragment {viewType.Name}: the current activity cannot host it and it names no ActivityHostViewModelType");
            }
            bool startHost;
            lock (_pendingFragments)
            {
                _pendingFragments.Add(new PendingFragment(hostType, viewType, request, attribute));
                startHost = _hostsStarting.Add(hostType);
            }
            if (startHost)
            {
                var hostViewType = ViewsContainer.GetViewType(hostType)
                    ?? throw new MvxException($"No activity found for host view model {hostType.FullName} of fragment {viewType.Name}");
                ShowActivity(hostViewType, new MvxViewModelRequest(hostType) { PresentationValues = request.PresentationValues });
            }
            return true;
        }

        protected virtual void ShowFragmentIn(FragmentActivity host, Type viewType, MvxViewModelRequest request, MvxFragmentPresentationAttribute attribute)
        {
            var fragment = (Fragment)Activator.CreateInstance(viewType);
            if (fragment is IMvxView view)
            {
                view.ViewModel = MvxAndroidViewHelper.LoadViewModel(request);
            }
            var tag = viewType.Name;
            var manager = host.SupportFragmentManager;
            if (attribute.PopBackStack == MvxPopBackStack.AllViewModels || attribute.PopBackStackImmediateFlag == MvxPopBackStack.AllViewModels)
            {
                manager.PopBackStackImmediate(null, FragmentManager.PopBackStackInclusive);
            }
            else if ((attribute.PopBackStack != MvxPopBackStack.None || attribute.PopBackStackImmediateFlag != MvxPopBackStack.None)
                && IsOnBackStack(manager, tag))
            {
                manager.PopBackStackImmediate(tag, FragmentManager.PopBackStackInclusive);
            }
            var transaction = manager.BeginTransaction();
            transaction.Replace(attribute.FragmentContentId, fragment, tag);
            if (attribute.AddToBackStack)
            {
                transaction.AddToBackStack(tag);
            }
            transaction.Commit();
        }

        protected virtual void CloseFragment(Fragment fragment)
        {
            var manager = fragment.FragmentManager;
            if (manager == null)
            {
                return;
            }
            if (fragment.Tag != null && IsOnBackStack(manager, fragment.Tag))
            {
                manager.PopBackStackImmediate(fragment.Tag, FragmentManager.PopBackStackInclusive);
            }
            else
            {
                manager.BeginTransaction().Remove(fragment).Commit();
            }
        }

        // Shows the fragments waiting for this activity as their host.
        protected virtual void OnActivityCreated(Activity activity)
        {
            if (!(activity is FragmentActivity host) || !(activity is IMvxView view) || view.ViewModel == null)
            {
                return;
            }
            List<PendingFragment> ready;
            lock (_pendingFragments)
            {
                ready = _pendingFragments.Where(p => p.HostType.IsInstanceOfType(view.ViewModel)).ToList();
                foreach (var pending in ready)
                {
                    _pendingFragments.Remove(pending);
                    _hostsStarting.Remove(pending.HostType);
                }
            }
            foreach (var pending in ready)
            {
                ShowFragmentIn(host, pending.ViewType, pending.Request, pending.Attribute);
            }
        }

        private static bool IsHost(FragmentActivity activity, Type hostType)
        {
            if (activity.IsFinishing)
            {
                return false;
            }
            if (hostType == null)
            {
                return true;
            }
            return activity is IMvxView view && hostType.IsInstanceOfType(view.ViewModel);
        }

        private static bool IsOnBackStack(FragmentManager manager, string name)
        {
            for (var i = 0; i < manager.BackStackEntryCount; i++)
            {
                if (manager.GetBackStackEntryAt(i).Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        private static void OnDeviceActivityCreated(Activity activity)
        {
            var provider = Mvx.IoCProvider;
            if (provider != null && provider.TryResolve(out IMvxViewPresenter presenter) && presenter is MvxAndroidViewPresenter androidPresenter)
            {
                androidPresenter.OnActivityCreated(activity);
            }
        }

        private sealed class PendingFragment
        {
            public PendingFragment(Type hostType, Type viewType, MvxViewModelRequest request, MvxFragmentPresentationAttribute attribute)
            {
                HostType = hostType;
                ViewType = viewType;
                Request = request;
                Attribute = attribute;
            }

            public Type HostType { get; }

            public Type ViewType { get; }

            public MvxViewModelRequest Request { get; }

            public MvxFragmentPresentationAttribute Attribute { get; }
        }
    }
}
