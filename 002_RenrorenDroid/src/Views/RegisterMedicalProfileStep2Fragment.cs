/*
 * Runs the second registration step, where dependants are added, in the register form's content
 * area. A two-way bound dependant count makes the dependants block redraw when it changes, and the
 * dependants recycler view is kept from taking focus or scrolling on its own.
 */
using Android.OS;
using Android.Views;
using Android.Support.V7.Widget;
using Renroren.ViewModels;
using Renroren.Droid.Controls;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Android.Widget;
using Plugin.CurrentActivity;
using Android.Support.V7.App;
using Renroren.Models;
using ZXing.Mobile;
using MvvmCross.WeakSubscription;
using MvvmCross.Binding.BindingContext;
using Android.Graphics;
using Android.Content.PM;

namespace Renroren.Droid.Views
{
    [MvxFragmentPresentation(typeof(RegisterMedicalProfileViewModel), Resource.Id.registerFormContent, true)]
    [Android.Runtime.Register("renroren.droid.views.RegisterMedicalProfileStep2Fragment")]
    public class RegisterMedicalProfileStep2Fragment : MvxFragment<RegisterMedicalProfileStep2ViewModel>
    {
        private int _numberOfDependants;

        /// <summary>
        /// Bound two-way to the view model's NumberOfDependants. Only a changed value stores the
        /// count and invalidates the dependants layout, so setting 2 twice redraws once.
        /// </summary>
        public int NumberOfDependants
        {
            get => _numberOfDependants;
            set
            {
                if (_numberOfDependants != value)
                {
                    _numberOfDependants = value;
                    // View is the fragment's root view, which must exist whenever the count
                    // changes.
                    View.FindViewById<RelativeLayout>(Resource.Id.registerMedicalProfileStep2_Dependants).Invalidate();
                }
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.register_medical_profile_step2_view, null);

            var set = this.CreateBindingSet<RegisterMedicalProfileStep2Fragment, RegisterMedicalProfileStep2ViewModel>();
            // The binding is applied before the font and list setup; those later steps do not
            // touch bound values.
            set.Bind(this).For(b => b.NumberOfDependants).To(vm => vm.NumberOfDependants).TwoWay();
            set.Apply();

            SetFont(view);

            var dependantsList = view.FindViewById<MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView>(Resource.Id.registerMedicalProfileStep2_DependantDisplay);
            dependantsList.Focusable = false;
            // With nested scrolling off, the list does not scroll by itself inside its parent and
            // moves with the surrounding layout.
            dependantsList.NestedScrollingEnabled = false;
            return view;
        }

        /// <summary>
        /// Loads the font asset and applies it only to the add-dependant button.
        /// </summary>
        private void SetFont(View view)
        {
            // Create fonts
            var font = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

            // Set fonts
            view.FindViewById<Button>(Resource.Id.registerMedicalProfileStep2_addDependandButton).SetTypeface(font, TypefaceStyle.Normal);
        }
    }
}
