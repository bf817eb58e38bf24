/*
 * Runs the profile-editing screen for MyProfileViewModel. OnCreate inflates the layout, applies
 * one font to the fields, binds the busy overlay to the view model's busy state, and makes the
 * date-of-birth field open a date picker whose result goes back through OnDateSet to
 * ViewModel.DateOfBirth. The country field stays inert until the view model reports countries
 * loaded; the one-way binding then sets AreCountriesLoaded, whose setter builds a single-choice
 * dialog over ViewModel.PhysicalAddress.Countries. OnDestroy detaches the click handlers kept in
 * fields and disposes the last picker.
 */
using Android.App;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Models;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;
using System;
using Android.Support.V4.Widget;
using System.Linq;
using System.Runtime;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Util;
using Android.Support.Design.Widget;

namespace Renroren.Droid.Views
{
    [Activity(Theme ="@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden, ResizeableActivity = true)]
    public class MyProfileView : BaseAppCompatActivity<MyProfileViewModel>, DatePickerDialog.IOnDateSetListener
    {
        private EditText _dateSelect;
        private DatePickerDialog _datePicker;
        /// <summary>
        /// Kept in a field so OnDestroy can remove the same delegate instance it added.
        /// </summary>
        private EventHandler _dateSelectClickHandler;
        private EditText _countrySelect;
        private EventHandler _countryEditTextClickHandler;
        /// <summary>
        /// Shared by every country dialog the field opens; it writes the chosen item back to the
        /// view model.
        /// </summary>
        private EventHandler<DialogClickEventArgs> _countrySelectItemHandler;
        private IListAdapter _countryAdapter;
        private SwipeRefreshLayout refresher;
        private TextInputLayout _countryInputLayout;
        private TextInputEditText _countryInputEditText;

        private bool _areCountriesLoaded;
        public bool AreCountriesLoaded
        {
            get => _areCountriesLoaded;
            // Only a change of value is acted on, and only a change to true builds the dropdown,
            // so repeated true values from the binding do not rebuild it.
            set
            {
                if (_areCountriesLoaded != value)
                {
                    _areCountriesLoaded = value;
                    if (_areCountriesLoaded)
                    {
                        ConfigureCountryDropDown();
                    }
                }
            }
        }

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            // Window features have to be requested before content is set, so this must precede
            // SetContentView.
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            this.SetContentView(Resource.Layout.MyProfileView);
            // Needs the inflated layout, because it looks each field up by ID.
            SetFont();


            refresher = FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.Layout);
            _dateSelect = FindViewById<EditText>(Resource.Id.edit_dob);
            _dateSelectClickHandler = (sender, args) =>
            {
                // Reopens the picker on the date already in the field, for example "1990-03-15"
                // opens on 15 March 1990; empty or unparsable text falls back to today.
                var cb = DateTime.TryParse(_dateSelect.Text, out var date) ? date : DateTime.Today;
                // The activity is both the context and the listener, so the pick arrives in
                // OnDateSet; the month is passed as Month - 1 because the picker counts months
                // from zero (March is 2).
                _datePicker = new DatePickerDialog(this, this, cb.Year, cb.Month - 1, cb.Day);
                _datePicker.Show();
            };
            _dateSelect.Click += _dateSelectClickHandler;

            _countryInputLayout = FindViewById<TextInputLayout>(Resource.Id.layout_edit_country_of_residence);
            _countryInputEditText = ((TextInputEditText)FindViewById<TextInputEditText>(Resource.Id.edit_country_of_residence));
            // The hint shows inside the empty field until the first country dialog opens and moves
            // it to the layout label.
            _countryInputEditText.SetHint(Resource.String.edit_country_of_residence_hint);

            var set = this.CreateBindingSet<MyProfileView, MyProfileViewModel>();

            set.Bind(BindableHud)
                .For(b => b.Message)
                .To(vm => vm.BusyMessage);

            set.Bind(BindableHud)
                .For(b => b.Visible)
                .To(vm => vm.IsBusy);

            set.Bind(this)
                .For(b => b.AreCountriesLoaded)
                .To(vm => vm.AreCountriesLoaded)
                .Mode(MvvmCross.Binding.MvxBindingMode.OneWay);

            // Bindings take effect only once the set is applied.
            set.Apply();
        }

        protected override void OnDestroy()
        {
            // Only the most recently opened picker is referenced, so only that one is disposed.
            _datePicker?.Dispose();
            _dateSelect.Click -= _dateSelectClickHandler;
            // The country field gets a handler only after countries have loaded, so it may still
            // be null here.
            if (_countrySelect != null)
                _countrySelect.Click -= _countryEditTextClickHandler;
            base.OnDestroy();
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // Converts the picker's zero-based month back, so monthOfYear 2 becomes March; the
            // time part is midnight.
            DateTime isoDateValue = new DateTime(year, monthOfYear + 1, dayOfMonth);
            ViewModel.DateOfBirth = isoDateValue;
        }

        void SetFont()
        {
            // One typeface is loaded from the app assets and shared by every field and layout
            // below.
            var font = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
            FindViewById<TextInputEditText>(Resource.Id.edit_first_name).SetTypeface(font, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.layout_edit_first_name).Typeface = font;
            FindViewById<TextInputEditText>(Resource.Id.edit_last_name).SetTypeface(font, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.layout_edit_last_name).Typeface = font;
            FindViewById<TextInputEditText>(Resource.Id.edit_id_number).SetTypeface(font, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.layout_edit_id_number).Typeface = font;
            FindViewById<TextInputEditText>(Resource.Id.edit_dob).SetTypeface(font, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.layout_edit_dob).Typeface = font;
            FindViewById<TextInputEditText>(Resource.Id.edit_email).SetTypeface(font, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.layout_edit_email).Typeface = font;
            FindViewById<TextInputLayout>(Resource.Id.layout_edit_mobile_prefix).Typeface = font;
            FindViewById<TextInputEditText>(Resource.Id.edit_city).SetTypeface(font, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.layout_edit_city).Typeface = font;
            FindViewById<TextInputLayout>(Resource.Id.layout_edit_country_of_residence).Typeface = font;
            FindViewById<TextInputEditText>(Resource.Id.edit_address_line1).SetTypeface(font, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.layout_edit_address_line1).Typeface = font;
            FindViewById<TextInputEditText>(Resource.Id.edit_address_line2).SetTypeface(font, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.layout_edit_address_line2).Typeface = font;
            FindViewById<TextInputEditText>(Resource.Id.edit_postal_code).SetTypeface(font, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.layout_edit_postal_code).Typeface = font;
            FindViewById<TextInputEditText>(Resource.Id.edit_country_of_residence).SetTypeface(font, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.layout_edit_country_of_residence).Typeface = font;
            FindViewById<TextInputEditText>(Resource.Id.edit_mobile_number).SetTypeface(font, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.layout_edit_mobile_number).Typeface = font;
            FindViewById<Button>(Resource.Id.button_save).SetTypeface(font, TypefaceStyle.Normal);
        }

        void ConfigureCountryDropDown()
        {
            _countrySelectItemHandler = (sender, args) =>
            {
                // Which is the tapped row's position in the adapter; it indexes Countries
                // directly, which relies on the list keeping the same order and length it had when
                // the adapter was built.
                var index = args.Which;
                _countrySelect.Text = ViewModel.PhysicalAddress.Countries[index].Title;
                ViewModel.PhysicalAddress.SelectedCountry = ViewModel.PhysicalAddress.Countries[index];
                (sender as AlertDialog).Dismiss();
            };

            // The adapter holds a list copied from Countries at load time and shows each item
            // through its ToString.
            _countryAdapter = new ArrayAdapter<DropDownItem>(this, Resource.Layout.select_dialog_singlechoice_material, ViewModel.PhysicalAddress.Countries.ToList());

            // Same view ID as _countryInputEditText, so both fields refer to the same text box.
            _countrySelect = FindViewById<EditText>(Resource.Id.edit_country_of_residence);
            _countryEditTextClickHandler = (sender, args) =>
            {

                var builder = new AlertDialog.Builder(this);
                builder.SetTitle(_countrySelect.Hint);
                // Passing -1 leaves no row checked each time the dialog opens, even after a
                // country has been chosen.
                builder.SetSingleChoiceItems(_countryAdapter, -1, _countrySelectItemHandler);
                builder.Create().Show();

                // After the first open, the label text moves to the floating layout hint and the
                // inner hint is cleared.
                _countryInputLayout.Hint = Resources.GetString(Resource.String.edit_country_of_residence_label);
                _countryInputEditText.Hint = "";
            };
            _countrySelect.Click += _countryEditTextClickHandler;
        }
    }
}
