/*
 * Collects a script profile in a portrait activity bound to ScriptProfileViewModel, and applies
 * one asset font to its fields. OnCreate wires a date field that opens a picker seeded from the
 * field's own text. It also binds the busy overlay and two view properties one way from the view
 * model. When the view model reports its titles as loaded, the bound AreTitlesLoaded setter builds
 * a single-choice dialog for the title field; picking an item writes both the field text and the
 * view model's SelectedTitle. OnDestroy removes the click handlers this class attached.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using System;
using System.Text;
using System.Linq;
using Android.Graphics;
using Renroren.Models;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;

namespace Renroren.Droid.Views
{
    [Activity(Theme = "@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden, ResizeableActivity = true)]
    public class ScriptProfileView : BaseAppCompatActivity<ScriptProfileViewModel>, DatePickerDialog.IOnDateSetListener
    {
        private EditText _dateSelect;
        /// <summary>
        /// A new picker is built on every click of the date field; this field keeps the latest one
        /// so OnDestroy can dispose it.
        /// </summary>
        private DatePickerDialog _datePicker;
        /// <summary>
        /// The handlers are kept in fields so OnDestroy can unsubscribe the exact delegate
        /// instances that were added.
        /// </summary>
        private EventHandler _dateSelectClickHandler;

        /// <summary>
        /// Assigned only in ConfigureTitleDropDown, so it stays null until the titles load;
        /// OnDestroy checks for that case.
        /// </summary>
        private EditText _titleSelect;
        private EventHandler _titleEditTextClickHandler;
        private EventHandler<DialogClickEventArgs> _titleSelectItemHandler;
        private IListAdapter _titleAdapter;
        private TextInputLayout _titleInputLayout;
        /// <summary>
        /// Uses the same view id (titleSelect) as _titleSelect, looked up with the text-input type
        /// so its hint can be managed.
        /// </summary>
        private TextInputEditText _titleInputEditText;
        private bool _areTitlesLoaded;
        private int _numberOfDependants;

        /// <summary>
        /// Bound one way from the view model. Only a change to true builds the title dialog, and
        /// setting true again is ignored. The view model's Titles must already be filled when this
        /// flips.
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
                        ConfigureTitleDropDown();
                    }
                }
            }
        }


        /// <summary>
        /// Android's picker months are zero-based, so year 2001, month 2, day 15 becomes 15 March
        /// 2001 before it is pushed to the view model.
        /// </summary>
        public void OnDateSet(DatePicker view, int year, int month, int day)
        {
            var selectedDate = new DateTime(year, month + 1, day);
            ViewModel.DateOfBirth = selectedDate;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.ScriptProfileView);
            SetFont();

            _dateSelect = FindViewById<EditText>(Resource.Id.dateSelect);
            // Each click opens the picker at the date already in the field. Text such as
            // 2001-03-15 parses and opens at year 2001, month index 2, day 15. Empty or
            // unparseable text falls back to today.
            _dateSelectClickHandler = (sender, args) =>
            {
                if (!DateTime.TryParse(_dateSelect.Text, out DateTime selectDate))
                {
                    selectDate = DateTime.Today;
                }

                // The activity is both the context and the listener, so the chosen date arrives in
                // OnDateSet.
                _datePicker = new DatePickerDialog(this,
                    this,
                    selectDate.Year, selectDate.Month - 1, selectDate.Day);
                _datePicker.Show();
            };
            _dateSelect.Click += _dateSelectClickHandler;

            _titleInputLayout = FindViewById<TextInputLayout>(Resource.Id.titleInputLayout);
            _titleInputEditText = FindViewById<TextInputEditText>(Resource.Id.titleSelect);
            // The field shows the "choose" placeholder until the first click swaps it for the
            // layout's floating label.
            _titleInputEditText.SetHint(Resource.String.choose);

            // The busy overlay's message and visibility follow BusyMessage and IsBusy in the view
            // model.
            var set = this.CreateBindingSet<ScriptProfileView, ScriptProfileViewModel>();
            set.Bind(BindableHud)
                .For(b => b.Message)
                .To(vm => vm.BusyMessage);
            set.Bind(BindableHud)
                .For(b => b.Visible)
                .To(vm => vm.IsBusy);
            // These one-way bindings push view model changes into the public properties below; the
            // view never writes back.
            set.Bind(this)
                .For(b => b.NumberOfDependants)
                .To(vm => vm.NumberOfDependants)
                .Mode(MvvmCross.Binding.MvxBindingMode.OneWay);
            set.Bind(this)
                .For(b => b.AreTitlesLoaded)
                .To(vm => vm.AreTitlesLoaded)
                .Mode(MvvmCross.Binding.MvxBindingMode.OneWay);
            set.Apply();

            // With focus and nested scrolling turned off, the list neither takes focus nor runs
            // its own nested scroll inside the form.
            var recyclerView = FindViewById<MvxRecyclerView>(Resource.Id.recyclerview);
            recyclerView.Focusable = false;
            recyclerView.NestedScrollingEnabled = false;
        }

        /// <summary>
        /// The first back press only closes visible tooltips and keeps the screen open; a press
        /// with no tooltips showing leaves normally.
        /// </summary>
        public override void OnBackPressed()
        {
            if (ViewModel.AreAnyTooltipsVisible)
            {
                ViewModel.CloseTooltipsCommand.Execute();
                return;
            }

            base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            _datePicker?.Dispose();
            _dateSelect.Click -= _dateSelectClickHandler;
            if (_titleSelect != null)
            {
                _titleSelect.Click -= _titleEditTextClickHandler;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Bound from the view model. A changed count invalidates the SingleDependant layout so it
        /// redraws; an unchanged value does nothing.
        /// </summary>
        public int NumberOfDependants
        {
            get => _numberOfDependants;
            set
            {
                if (_numberOfDependants != value)
                {
                    _numberOfDependants = value;
                    FindViewById<RelativeLayout>(Resource.Id.SingleDependant).Invalidate();
                }
            }
        }

        /// <summary>
        /// Applies one asset typeface to each input, its floating-label layout, the radio buttons
        /// and the submit button. It must run after SetContentView, because every id here is looked
        /// up in that layout.
        /// </summary>
        private void SetFont()
        {
            var tfButton = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

            FindViewById<TextInputEditText>(Resource.Id.titleSelect).SetTypeface(tfButton, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.titleInputLayout).Typeface = tfButton;

            FindViewById<TextInputEditText>(Resource.Id.feedbackComments).SetTypeface(tfButton, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.feedbackCommentsInputLayout).Typeface = tfButton;

            FindViewById<TextInputEditText>(Resource.Id.gmpNumber).SetTypeface(tfButton, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.gmpNumberInputLayout).Typeface = tfButton;

            FindViewById<TextInputEditText>(Resource.Id.name).SetTypeface(tfButton, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.nameInputLayout).Typeface = tfButton;

            FindViewById<TextInputEditText>(Resource.Id.dateSelect).SetTypeface(tfButton, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.dateInputLayout).Typeface = tfButton;

            FindViewById<RadioButton>(Resource.Id.female).SetTypeface(tfButton, TypefaceStyle.Normal);
            FindViewById<RadioButton>(Resource.Id.male).SetTypeface(tfButton, TypefaceStyle.Normal);

            FindViewById<TextInputEditText>(Resource.Id.email).SetTypeface(tfButton, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.emailInputLayout).Typeface = tfButton;

            FindViewById<TextInputEditText>(Resource.Id.address2).SetTypeface(tfButton, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.address2InputLayout).Typeface = tfButton;

            FindViewById<TextInputEditText>(Resource.Id.address3).SetTypeface(tfButton, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.address3InputLayout).Typeface = tfButton;

            FindViewById<TextInputEditText>(Resource.Id.phoneNumber).SetTypeface(tfButton, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.phoneNumberInputLayout).Typeface = tfButton;

            FindViewById<TextInputEditText>(Resource.Id.medicalAidNumber).SetTypeface(tfButton, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.medicalAidNumberInputLayout).Typeface = tfButton;

            FindViewById<RadioButton>(Resource.Id.customerDeclined).Typeface = tfButton;
            FindViewById<RadioButton>(Resource.Id.customerAgreed).Typeface = tfButton;
            FindViewById<Button>(Resource.Id.submitBtn).SetTypeface(tfButton, TypefaceStyle.Normal);
        }

        /// <summary>
        /// Builds the title dropdown from the view model's Titles as they are at this moment. The
        /// adapter holds a copied list, so dialog positions line up with Titles indices only while
        /// Titles is unchanged.
        /// </summary>
        private void ConfigureTitleDropDown()
        {
            // Maps the tapped position back into Titles. For example, position 1 writes the second
            // title's text into the field, sets that entry as SelectedTitle, and then closes the
            // dialog that raised the event.
            _titleSelectItemHandler = (_, args) =>
            {
                var which = args.Which;
                _titleSelect.Text = ViewModel.Titles[which].Title;
                ViewModel.SelectedTitle = ViewModel.Titles[which];
                ((Dialog)_).Dismiss();
            };
            _titleAdapter = new ArrayAdapter<DropDownItem>(this,
                Resource.Layout.support_simple_spinner_dropdown_item_custom,
                ViewModel.Titles.ToList());

            _titleSelect = FindViewById<EditText>(Resource.Id.titleSelect);
            _titleEditTextClickHandler = (sender, args) =>
            {
                // No item starts checked (-1). The dialog title reads the field's current hint.
                // After Show, the layout takes the title label and the field's own hint is
                // blanked, so later clicks read an empty hint.
                var alertBuilder = new AlertDialog.Builder(this);
                alertBuilder.SetTitle(_titleSelect.Hint);
                alertBuilder.SetSingleChoiceItems(_titleAdapter, -1, _titleSelectItemHandler);
                alertBuilder.Create().Show();
                _titleInputLayout.Hint = Resources.GetString(Resource.String.title);
                _titleInputEditText.Hint = "";
            };

            // Attached only here, which is why OnDestroy detaches it only when _titleSelect is
            // set.
            _titleSelect.Click += _titleEditTextClickHandler;
        }
    }
}
