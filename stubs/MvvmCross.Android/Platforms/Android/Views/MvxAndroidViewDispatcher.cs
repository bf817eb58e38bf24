// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Views.MvxAndroidViewDispatcher and the Android main-thread
// dispatcher it builds on): the navigation service's way to the presenter, and the app's way to the UI thread.
// The main thread is the one whose SynchronizationContext was Application.SynchronizationContext when the dispatcher
// was made (the setup runs on the device's main thread, so each launch gets its own). RequestMainThreadAction runs
// the action at once on that thread (masking exceptions as the core dispatcher does) and posts it there from another
// thread. ShowViewModel and ChangePresentation run the presenter on the main thread too: at once there, else posted,
// the returned task finishing once the presenter has run; the presenter's exceptions (e.g. no view for a view model)
// reach the caller through the task. Work posted after the app has stopped is dropped (its task never finishes).
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Base;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Views
{
    public class MvxAndroidViewDispatcher : MvxMainThreadDispatcher, IMvxViewDispatcher
    {
        private readonly IMvxViewPresenter _presenter;
        private readonly SynchronizationContext _mainThread = global::Android.App.Application.SynchronizationContext;

        public MvxAndroidViewDispatcher(IMvxViewPresenter presenter)
        {
            _presenter = presenter;
        }

        public bool IsOnMainThread => _mainThread == null || SynchronizationContext.Current == _mainThread;

        public override bool RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            if (IsOnMainThread)
            {
                return base.RequestMainThreadAction(action, maskExceptions);
            }

            _mainThread.Post(_ => base.RequestMainThreadAction(action, maskExceptions), null);
            return true;
        }

        public Task<bool> ShowViewModel(MvxViewModelRequest request) => OnMainThread(() => _presenter.Show(request));

        public Task<bool> ChangePresentation(MvxPresentationHint hint) => OnMainThread(() => _presenter.ChangePresentation(hint));

        private Task<bool> OnMainThread(Func<Task<bool>> work)
        {
            if (IsOnMainThread)
            {
                return work();
            }

            var done = new TaskCompletionSource<Task<bool>>(TaskCreationOptions.RunContinuationsAsynchronously);
            _mainThread.Post(_ =>
            {
                try
                {
                    done.SetResult(work());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }, null);
            return done.Task.Unwrap();
        }
    }
}
