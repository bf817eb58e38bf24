// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Presenters.Attributes): how the presenter shows a fragment:
// in the activity showing ActivityHostViewModelType, replacing the contents of the FragmentContentId container,
// optionally added to the fragment back stack. Shaped after the project's callers, not the MvvmCross 6 API:
// ctor (Type, int, bool) with named addToBackStack:/popBackStackImmediateFlag:, and the extra property PopBackStack.
// MvxPopBackStack, applied by the presenter before the fragment is shown:
//   Is, Inclusive   - when this fragment type is on the host's back stack, pop down to and including its entry;
//   AllViewModels   - pop the host's whole fragment back stack.
using System;

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    public enum MvxPopBackStack
    {
        None = 0,
        Is = 1,
        Inclusive = 2,
        AllViewModels = 3
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MvxFragmentPresentationAttribute : Attribute
    {
        public MvxFragmentPresentationAttribute(
            Type activityHostViewModelType = null,
            int fragmentContentId = global::Android.Resource.Id.Content,
            bool addToBackStack = false,
            MvxPopBackStack popBackStackImmediateFlag = MvxPopBackStack.None)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
            PopBackStackImmediateFlag = popBackStackImmediateFlag;
        }

        public Type ActivityHostViewModelType { get; set; }

        public int FragmentContentId { get; set; }

        public bool AddToBackStack { get; set; }

        public MvxPopBackStack PopBackStackImmediateFlag { get; set; }

        public MvxPopBackStack PopBackStack { get; set; }
    }
}
