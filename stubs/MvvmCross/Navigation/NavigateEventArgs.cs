// Stand-in for MvvmCross (MvvmCross.Navigation): arguments of the navigation service's After* events.
// Parameter and PresentationBundle (not in MvvmCross) let tests see what a navigation carried.
using System;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public class NavigateEventArgs : EventArgs
    {
        public NavigateEventArgs(IMvxViewModel viewModel, object parameter = null, IMvxBundle presentationBundle = null)
        {
            ViewModel = viewModel;
            Parameter = parameter;
            PresentationBundle = presentationBundle;
        }

        public IMvxViewModel ViewModel { get; }

        public object Parameter { get; }

        public IMvxBundle PresentationBundle { get; }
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
