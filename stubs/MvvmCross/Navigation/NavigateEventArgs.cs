// Stand-in for MvvmCross (MvvmCross.Navigation): arguments of the navigation service's After* events.
using System;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public class NavigateEventArgs : EventArgs
    {
        public NavigateEventArgs(IMvxViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public IMvxViewModel ViewModel { get; }
    }

    public class ChangePresentationEventArgs : EventArgs
    {
        public ChangePresentationEventArgs(MvxPresentationHint hint, bool result)
        {
            Hint = hint;
            Result = result;
        }

        public MvxPresentationHint Hint { get; }

        public bool Result { get; }
    }
}
