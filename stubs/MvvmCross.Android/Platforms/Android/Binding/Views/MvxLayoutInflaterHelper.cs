// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Binding.Views, the binding layout inflater): the inflater of
// a binding context owner: an activity's own, a fragment's host activity's, else one on the application context.
using System;
using Android.App;
using Android.Views;
using MvvmCross.Binding.BindingContext;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    internal static class MvxLayoutInflaterHelper
    {
        public static LayoutInflater InflaterFor(IMvxBindingContextOwner owner)
        {
            switch (owner)
            {
                case Activity activity:
                    return activity.LayoutInflater;
                case global::Android.Support.V4.App.Fragment fragment when fragment.Activity != null:
                    return fragment.Activity.LayoutInflater;
                default:
                    var context = Application.Context
                        ?? throw new InvalidOperationException($"BindingInflate: {owner?.GetType().Name} has no context to inflate with");
                    return LayoutInflater.From(context);
            }
        }
    }
}
