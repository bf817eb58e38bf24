/*
 * Runs the first step of medical profile registration inside the register form's content area. It
 * inflates a bound layout, applies one asset font across every field, and binds the busy
 * indicator, subheading and a two-way titles-loaded flag. Once titles are available, it turns the
 * title input into a tap-to-open single-choice dialog whose choice goes into the input text and
 * the view model's SelectedTitle. The click handlers are kept in fields so OnDestroyView can
 * detach the title handler.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Models;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.WeakSubscription;
using ZXing.Mobile;
using System.Linq;

namespace Renroren.Droid.Views
{
    [MvxFragmentPresentation(typeof(RegisterMedicalProfileViewModel), Resource.Id.registerFormContent, true)]
    [Android.Runtime.Register("renroren.droid.views.RegisterMedicalProfileStep1Fragment")]
    public class RegisterMedicalProfileStep1Fragment : MvxFragment<RegisterMedicalProfileStep1ViewModel>
    {
        bool _areTitlesLoaded;
        /// <summary>
        /// Bound two-way to the view model. A change to true builds the title dropdown on the
        /// fragment's current root view; setting the same value again does nothing.
        /// </summary>
        public bool AreTitlesLoaded
        {
            get => _areTitlesLoaded;
            set
            {
                if (_areTitlesLoaded != value)
                {
                    _areTitlesLoaded = value;
                    if (_areTitlesLoaded)
                    {
                        ConfigureTitleDropDown(View);
                    }
                }
            }
        }

        protected Renroren.Droid.Controls.BindableHud BindableHud { get; set; }

        /// <summary>
        /// Holds the title input once the dropdown is configured, and stays null until then. The
        /// handler fields keep the exact delegates so they can be unsubscribed later.
        /// </summary>
        private EditText _titleSelect = null;
        private EventHandler _titleEditTextClickHandler = null;

        private EventHandler<DialogClickEventArgs> _titleSelectItemHandler = null;

        private IListAdapter _titleAdapter = null;

        private TextView _subheadingTextView = null;

        private TextInputLayout _titleInputLayout;
        private TextInputEditText _titleInputEditText;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.register_medical_profile_step1_view, null);
            SetFont(view);

            // Created before the binding set is built, because the bindings target the instance
            // that exists when Apply runs.
            BindableHud = new BindableHud(Activity);
            _subheadingTextView = view.FindViewById<TextView>(Resource.Id.registerMedicalProfileStep1_subheading);
            _titleInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.registerMedicalProfileStep1_titleInputLayout);
            _titleInputEditText = view.FindViewById<TextInputEditText>(Resource.Id.registerMedicalProfileStep1_titleInput);
            _titleInputEditText.SetHint(Resource.String.register_user_medical_profile_step1_title_hint);

            var set = this.CreateBindingSet<RegisterMedicalProfileStep1Fragment, RegisterMedicalProfileStep1ViewModel>();
            set.Bind(BindableHud).For(b => b.Message).To(vm => vm.BusyMessage);
            set.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Bind(this).For(b => b.AreTitlesLoaded).TwoWay().To(vm => vm.AreTitlesLoaded);


            set.Bind(_subheadingTextView).To(vm => vm.SubheadingCopy);
            set.Apply();

            // The flag field lives on the fragment instance, so it can already be true when the
            // view is recreated. The setter reacts only to a change, so the new view gets its
            // dropdown configured here instead.
            if (AreTitlesLoaded && ViewModel.Titles != null)
            {
                ConfigureTitleDropDown(view);
            }

            var tcText = view.FindViewById<RenrorenUnderlinedTextView>(Resource.Id.registerMedicalProfileStep1_TermsAndConditions);
            // This lambda is not stored, so its lifetime is tied to the text view it is attached
            // to.
            tcText.Click += (e, o) => ViewModel.TermsAndConditionsCommand.Execute();

            return view;
        }

        public override void OnDestroyView()
        {
            // Null when titles never loaded, in which case there is no handler to remove.
            if (_titleSelect != null)
            {
                _titleSelect.Click -= _titleEditTextClickHandler;
            }

            base.OnDestroyView();
        }

        /// <summary>
        /// Loads the font asset and applies it to the inputs, layouts, radio buttons, check boxes
        /// and next button. The lookups are not null-checked, so every id must exist in the step 1
        /// layout.
        /// </summary>
        private void SetFont(View view)
        {
            // Create fonts
            var font = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

            // Set fonts
            view.FindViewById<TextInputEditText>(Resource.Id.registerMedicalProfileStep1_titleInput).SetTypeface(font, TypefaceStyle.Normal); ;
            view.FindViewById<TextInputLayout>(Resource.Id.registerMedicalProfileStep1_titleInputLayout).Typeface = font;

            view.FindViewById<RadioButton>(Resource.Id.registerMedicalProfileStep1_maleRadioButton).SetTypeface(font, TypefaceStyle.Normal);
            view.FindViewById<RadioButton>(Resource.Id.registerMedicalProfileStep1_femaleRadioButton).SetTypeface(font, TypefaceStyle.Normal);

            view.FindViewById<TextInputEditText>(Resource.Id.registerMedicalProfileStep1_nameInput).SetTypeface(font, TypefaceStyle.Normal);
            view.FindViewById<TextInputLayout>(Resource.Id.registerMedicalProfileStep1_nameInputLayout).Typeface = font;

            view.FindViewById<TextInputEditText>(Resource.Id.registerMedicalProfileStep1_surnameInput).SetTypeface(font, TypefaceStyle.Normal);
            view.FindViewById<TextInputLayout>(Resource.Id.registerMedicalProfileStep1_surnameInputLayout).Typeface = font;

            view.FindViewById<TextInputEditText>(Resource.Id.registerMedicalProfileStep1_idNumberInput).SetTypeface(font, TypefaceStyle.Normal);
            view.FindViewById<TextInputLayout>(Resource.Id.registerMedicalProfileStep1_idNumberInputLayout).Typeface = font;

            view.FindViewById<TextInputEditText>(Resource.Id.registerMedicalProfileStep1_readOnlyIdNumberInput).SetTypeface(font, TypefaceStyle.Normal);
            view.FindViewById<TextInputLayout>(Resource.Id.registerMedicalProfileStep1_readOnlyIdNumberInputLayout).Typeface = font;

            view.FindViewById<TextInputEditText>(Resource.Id.registerMedicalProfileStep1_referenceInput).SetTypeface(font, TypefaceStyle.Normal);
            view.FindViewById<TextInputLayout>(Resource.Id.registerMedicalProfileStep1_referenceInputLayout).Typeface = font;

            view.FindViewById<RadioButton>(Resource.Id.registerMedicalProfileStep1_licenseCardRadioButton).Typeface = font;
            view.FindViewById<RadioButton>(Resource.Id.registerMedicalProfileStep1_passportRadioButton).Typeface = font;
            view.FindViewById<AppCompatCheckBox>(Resource.Id.registerMedicalProfileStep1_HasChronicMedication).Typeface = font;
            view.FindViewById<AppCompatCheckBox>(Resource.Id.registerMedicalProfileStep1_emailForPromotionsCheckbox).Typeface = font;
            view.FindViewById<Button>(Resource.Id.registerMedicalProfileStep1_nextButton).SetTypeface(font, TypefaceStyle.Normal);
        }

        private void ConfigureTitleDropDown(View view)
        {
            // Which is the row index in _titleAdapter, which is built from the same Titles
            // sequence. Tapping the second row gives Which 1, so the text becomes Titles[1].Title
            // and SelectedTitle becomes Titles[1] before the dialog closes.
            _titleSelectItemHandler = (sender, args) => {
                int position = args.Which;

                _titleSelect.Text = ViewModel.Titles[position].Title;
                ViewModel.SelectedTitle = ViewModel.Titles[position];
                ((Dialog)sender).Dismiss();
            };

            // The adapter holds a list copied from Titles at this moment. ArrayAdapter shows each
            // item's ToString in the item layout's text view.
            _titleAdapter = new ArrayAdapter<DropDownItem>(Activity, Resource.Layout.register_medical_profile_step1_titleselect_item, ViewModel.Titles.ToList());

            // This resolves the same widget that _titleInputEditText already refers to.
            _titleSelect = view.FindViewById<TextInputEditText>(Resource.Id.registerMedicalProfileStep1_titleInput);

            _titleEditTextClickHandler = (sender, args) => {
                AlertDialog.Builder builder = new AlertDialog.Builder(Activity);
                builder.SetTitle(_titleSelect.Hint);
                // A checked position of -1 opens the dialog with no row preselected.
                builder.SetSingleChoiceItems(_titleAdapter, -1, _titleSelectItemHandler);
                builder.Create().Show();
                // Once the dialog is open, the layout's floating label switches to the
                // selected-state hint and the edit text's own hint is cleared, so only one label
                // shows.
                _titleInputLayout.Hint = Resources.GetString(Resource.String.register_user_medical_profile_step1_title_hint_selected);
                _titleInputEditText.Hint = "";
            };

            _titleSelect.Click += _titleEditTextClickHandler;
        }
    }
}
