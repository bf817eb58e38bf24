/*
 * Second step of script submission, shown in the mainContent container of the
 * SubmitScriptViewModel host and added to the back stack. The view is inflated with MvvmCross
 * bindings and given a custom typeface, and a busy overlay follows IsBusy. The dependant field is
 * set up in stages: the view model's AreDependantsLoaded flows one way into this fragment's
 * property. When that property turns true, it builds an adapter from Dependants and hooks the
 * field's click, which opens a single-choice dialog. OnDestroyView unhooks the click and resets
 * the flag, so a new view repeats the setup.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Binding.BindingContext;
using Renroren.ViewModels;
using Android.Graphics;
using Android.Widget;
using Android.Support.Design.Widget;
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Renroren.Models;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Renroren.Droid.Controls;

namespace Renroren.Droid.Views
{
    [Android.Runtime.Register("renroren.droid.views.SubmitScriptStep2Fragment")]
    [MvxFragmentPresentation(typeof(SubmitScriptViewModel), Resource.Id.mainContent, addToBackStack: true, popBackStackImmediateFlag: MvxPopBackStack.Inclusive)]
    public class SubmitScriptStep2Fragment : MvxFragment<SubmitScriptStep2ViewModel>, IMvxBindingContextOwner
    {
        /// <summary>
        /// Stays null until the first configuration after loading, and that null check is the guard
        /// that subscribes the click only once.
        /// </summary>
        private EditText                _dependantSelect;
        private EventHandler            _dependantEditTextClickHandler;
        /// <summary>
        /// Created once in OnCreateView and passed to each dialog that the click handler builds.
        /// </summary>
        private EventHandler<DialogClickEventArgs> _dependantSelectItemHandler;

        private IListAdapter            _dependantAdapter;
        private TextInputLayout         _dependantInputLayout;
        private TextInputEditText       _dependantInputEditText;

        /// <summary>
        /// The change check means only a false-to-true transition reconfigures the drop-down;
        /// repeated true values from the binding do nothing.
        /// </summary>
        private bool                    _areDependantsLoaded;
        public bool AreDependantsLoaded
        {
            get => _areDependantsLoaded;
            set
            {
                if (_areDependantsLoaded != value)
                {
                    _areDependantsLoaded = value;
                    if(_areDependantsLoaded == true)
                    {
                        //Ensures the adapter is updated when not using drop down buttons
                        ConfigureDependantDropDown(this.View);
                    }
                }
            }
        }

        protected BindableHud BindableHud { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.SubmitScriptStep2Fragment, null);
            SetFont(view);

            //Initialize bindable hud
            BindableHud = new BindableHud(Activity);

            _dependantInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.inputLayout3);
            _dependantInputEditText = view.FindViewById<TextInputEditText>(Resource.Id.editText3);
            // This prompt shows until the first click, when the click handler moves a different
            // text to the layout hint and clears this one.
            _dependantInputEditText.SetHint(Resource.String.search_dependant_dropdown_option);

            var set = this.CreateBindingSet<SubmitScriptStep2Fragment, SubmitScriptStep2ViewModel>();
            // Each change of the view model flag runs this fragment's setter, and that setter is
            // what triggers ConfigureDependantDropDown.
            set.Bind(this).For(b => b.AreDependantsLoaded).To(vm => vm.AreDependantsLoaded).OneWay();
            set.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();

            _dependantSelectItemHandler = (sender, args) =>
            {
                // Which is the tapped row index and indexes Dependants directly, so it relies on
                // the adapter holding the same items in the same order. For example, tapping the
                // third row gives 2, and Dependants[2] fills both the field text and
                // SelectedDependant before the dialog closes.
                var items = args.Which;
                _dependantSelect.Text = ViewModel.Dependants[items].Title;
                ViewModel.SelectedDependant = ViewModel.Dependants[items];
                ((Dialog)sender).Dismiss();
            };

            view.FindViewById<Controls.RenrorenUnderlinedTextView>(Resource.Id.tcTextView).Click += (o, e) =>
            {
                ViewModel.TermsAndConditionsCommand.Execute();
            };

            return view;
        }


        public override void OnResume()
        {
            base.OnResume();
            // Runs on every resume, including returns from other screens, not only on first
            // creation.
            ViewModel.GetPatientDetailsAsync();
        }

        public override void OnDestroyView()
        {
            // The null check is needed because the click is attached only after dependants load.
            // Clearing the flag lets the setter's change check pass again when a new view binds
            // true.
            if (_dependantSelect != null)
                _dependantSelect.Click -= _dependantEditTextClickHandler;
            _dependantSelect = null;
            _areDependantsLoaded = false;
            base.OnDestroyView();
        }

        private void SetFont(View view)
        {
            // Loads the typeface from assets on each call and applies it to the step's radio
            // buttons, text fields, input layouts, check boxes and submit button. An id missing
            // from the layout makes FindViewById return null, and that assignment then throws.
            Typeface typeface = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
            view.FindViewById<RadioButton>(Resource.Id.optYesRadioButton).Typeface = typeface;
            view.FindViewById<RadioButton>(Resource.Id.optNoRadioButton).Typeface = typeface;
            view.FindViewById<TextInputEditText>(Resource.Id.editText3).SetTypeface(typeface, Android.Graphics.TypefaceStyle.Normal);
            view.FindViewById<TextInputLayout>(Resource.Id.inputLayout3).Typeface = typeface;
            view.FindViewById<RadioButton>(Resource.Id.optYesRadioButton_Om).Typeface = typeface;
            view.FindViewById<RadioButton>(Resource.Id.optNoRadioButton_Om).Typeface = typeface;
            view.FindViewById<TextInputEditText>(Resource.Id.editText6).SetTypeface(typeface, Android.Graphics.TypefaceStyle.Normal);
            view.FindViewById<TextInputLayout>(Resource.Id.inputLayout6).Typeface = typeface;
            view.FindViewById<TextInputEditText>(Resource.Id.editTextOther).SetTypeface(typeface, Android.Graphics.TypefaceStyle.Normal);
            view.FindViewById<TextInputLayout>(Resource.Id.inputLayoutOther).Typeface = typeface;
            view.FindViewById<TextInputEditText>(Resource.Id.editText2).SetTypeface(typeface, Android.Graphics.TypefaceStyle.Normal);
            view.FindViewById<TextInputLayout>(Resource.Id.inputLayout2).Typeface = typeface;
            view.FindViewById<TextInputEditText>(Resource.Id.editText4).SetTypeface(typeface, Android.Graphics.TypefaceStyle.Normal);
            view.FindViewById<TextInputLayout>(Resource.Id.inputLayout4).Typeface = typeface;
            view.FindViewById<TextInputEditText>(Resource.Id.editTextOther_Om).SetTypeface(typeface, Android.Graphics.TypefaceStyle.Normal);
            view.FindViewById<TextInputLayout>(Resource.Id.inputLayoutOther_Om).Typeface = typeface;
            view.FindViewById<AppCompatCheckBox>(Resource.Id.everySelectedDate).Typeface = typeface;
            view.FindViewById<AppCompatCheckBox>(Resource.Id.otherDate).Typeface = typeface;
            view.FindViewById<Button>(Resource.Id.submitScript_Button).SetTypeface(typeface, Android.Graphics.TypefaceStyle.Normal);
        }

        #region Dependant Selector Configuration

        /// <summary>
        /// Configures the drop down field
        /// NOTE: Only called when AreDependantsLoaded becomes true
        /// </summary>
        private void ConfigureDependantDropDown(View view)
        {

            // ToList takes a snapshot of Dependants, so later changes to the collection reach the
            // adapter only when this method runs again.
            _dependantAdapter = new ArrayAdapter<DropDownItem>(Activity, Resource.Layout.bindable_listitem, ViewModel.Dependants.ToList());

            //Edit text click handler
            _dependantEditTextClickHandler = (sender, args) =>
            {
                //Open dropdown with adapter
                var builder = new AlertDialog.Builder(Activity);
                builder.SetTitle(_dependantSelect.Hint);
                // Each click builds a new dialog titled with the field's current hint, with no row
                // preselected (-1).
                builder.SetSingleChoiceItems(_dependantAdapter, -1, _dependantSelectItemHandler);
                builder.Create().Show();
                // Once the dialog is shown, the hint moves from the edit text to the surrounding
                // layout.
                _dependantInputLayout.Hint = Resources.GetString(Resource.String.search_dependant);
                _dependantInputEditText.Hint = "";
            };

            //Only configure once
            if (_dependantSelect == null)
            {
                _dependantSelect = _dependantInputEditText;
                _dependantSelect.Click += _dependantEditTextClickHandler;
            }
        }
        #endregion
    }
}
