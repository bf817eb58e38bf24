/*
 * Three Android form screens built on MvvmCross, each inflating its layout, applying one asset
 * font to its inputs and binding a progress overlay's visibility to the view model's IsBusy. In
 * OnCreate the layout must be set before any FindViewById or SetFont call, and bindings are
 * applied last. EditDependantView adds two pickers: a date dialog whose result it receives itself
 * and writes to DateOfBirth, and a title chooser built only once the view model reports that
 * titles are loaded. The two repeat-request screens make Back close visible tooltips before it
 * leaves the screen.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// Implements IOnDateSetListener so it can pass itself as the listener of the date dialogs it
    /// opens.
    /// </summary>
    [Activity(
        ResizeableActivity = true,
        Theme = "@style/AppTheme.Forms",
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = Android.Views.SoftInput.StateAlwaysHidden)]
    public class EditDependantView : MvxAppCompatActivity<EditDependantViewModel>, DatePickerDialog.IOnDateSetListener
    {
        /// <summary>
        /// Created in OnCreate; its Visible property follows the view model's IsBusy.
        /// </summary>
        protected BindableHud BindableHud { get; set; }

        EditText _dateSelect;
        DatePickerDialog _datePicker;
        /// <summary>
        /// Handlers are stored in fields so OnDestroy can unsubscribe the same delegate instances
        /// it subscribed.
        /// </summary>
        EventHandler _dateSelectClickHandler;
        EditText _titleSelect;
        EventHandler _titleEditTextClickHandler;
        EventHandler<DialogClickEventArgs> _titleSelectItemHandler;
        IListAdapter _titleAdapter;
        TextInputLayout _titleInputLayout;
        TextInputEditText _titleInputEditText;

        private bool _areTitlesLoaded;

        public bool AreTitlesLoaded
        {
            get => _areTitlesLoaded;
            // ConfigureTitleDropDown runs only when the value changes to true; setting true again
            // does nothing, and setting false only records the value.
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
        /// DatePicker months are zero-based, so monthOfYear 0 with dayOfMonth 15 becomes the 15th
        /// of January.
        /// </summary>
        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            var dt = new DateTime(year, monthOfYear + 1, dayOfMonth);
            this.ViewModel.DateOfBirth = dt;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.edit_dependant);

            SetFont();

            _dateSelect = FindViewById<EditText>(Resource.Id.date_select);
            // Reopens the picker at the date already in the field, or at today when the text is
            // empty or cannot be parsed. The month is shifted back to zero-based, so a parsed
            // March (3) is passed as 2. A new dialog is created on every click.
            _dateSelectClickHandler = (sender, args) =>
            {
                DateTime date;
                if (!DateTime.TryParse(_dateSelect.Text, out date))
                {
                    date = DateTime.Today;
                }
                _datePicker = new DatePickerDialog(this, this, date.Year, date.Month - 1, date.Day);
                _datePicker.Show();
            };
            _dateSelect.Click += _dateSelectClickHandler;

            _titleInputLayout = FindViewById<TextInputLayout>(Resource.Id.titleInputLayout);
            _titleInputEditText = FindViewById<TextInputEditText>(Resource.Id.title_select);
            // This inner hint is later cleared by the title click handler, which moves the label
            // to the layout instead.
            _titleInputEditText.SetHint(Resource.String.title_select_label);

            BindableHud = new BindableHud(this);
            var set = this.CreateBindingSet<EditDependantView, EditDependantViewModel>();
            set.Bind(this.BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            // One-way binding: when the view model's AreTitlesLoaded changes, the setter above
            // runs and the dropdown is built at that point rather than during OnCreate.
            set.Bind(this).For(b => b.AreTitlesLoaded).To(vm => vm.AreTitlesLoaded).Mode(MvvmCross.Binding.MvxBindingMode.OneWay);
            set.Apply();
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
        }

        /// <summary>
        /// Disposes only the dialog most recently stored in _datePicker, then detaches the click
        /// handlers. _titleSelect is still null if the titles never finished loading, so it is
        /// checked first.
        /// </summary>
        protected override void OnDestroy()
        {
            if (_datePicker != null)
            {
                _datePicker.Dispose();
            }

            _dateSelect.Click -= _dateSelectClickHandler;

            if (_titleSelect != null)
            {
                _titleSelect.Click -= _titleEditTextClickHandler;
            }

            base.OnDestroy();
        }

        /// <summary>
        /// Loads the typeface from the app assets and applies it to each input and to its
        /// TextInputLayout, which draws the floating label. Every id must exist in edit_dependant,
        /// because FindViewById returns null for a missing view and the call on it would throw.
        /// </summary>
        void SetFont()
        {
            var face = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

            FindViewById<TextInputEditText>(Resource.Id.title_select).SetTypeface(face, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.titleInputLayout).Typeface = face;
            FindViewById<TextInputEditText>(Resource.Id.forename).SetTypeface(face, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.forenameInputLayout).Typeface = face;
            FindViewById<TextInputEditText>(Resource.Id.surname).SetTypeface(face, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.surnameInputLayout).Typeface = face;
            FindViewById<RadioButton>(Resource.Id.dependant_single_btn).SetTypeface(face, TypefaceStyle.Normal);
            FindViewById<RadioButton>(Resource.Id.dependant_double_btn).SetTypeface(face, TypefaceStyle.Normal);
            FindViewById<RadioButton>(Resource.Id.dependant_male_btn).SetTypeface(face, TypefaceStyle.Normal);
            FindViewById<RadioButton>(Resource.Id.dependant_female_btn).SetTypeface(face, TypefaceStyle.Normal);
            FindViewById<TextInputEditText>(Resource.Id.employee_ref).SetTypeface(face, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.employee_refInputLayout).Typeface = face;
            FindViewById<TextInputEditText>(Resource.Id.date_select).SetTypeface(face, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.date_selectInputLayout).Typeface = face;
            FindViewById<RadioButton>(Resource.Id.other_options_yes).Typeface = face;
            FindViewById<RadioButton>(Resource.Id.other_options_no).Typeface = face;
            FindViewById<Button>(Resource.Id.save).SetTypeface(face, TypefaceStyle.Normal);
        }

        /// <summary>
        /// The item handler uses args.Which as an index into ViewModel.Titles. The adapter is built
        /// from a ToList snapshot taken here, so the two line up only while Titles keeps the same
        /// order and count.
        /// </summary>
        void ConfigureTitleDropDown()
        {
            _titleSelectItemHandler = (sender, args) =>
            {
                var index = args.Which;
                // The field shows the item's Title text, while the whole item is stored on the
                // view model as SelectedTitle.
                _titleSelect.Text = this.ViewModel.Titles[index].Title;
                this.ViewModel.SelectedTitle = this.ViewModel.Titles[index];
                ((Dialog)sender).Dismiss();
            };

            _titleAdapter = new ArrayAdapter<Models.DropDownItem>(this, Resource.Layout.select_dialog_singlechoice_material, ViewModel.Titles.ToList());

            _titleSelect = FindViewById<EditText>(Resource.Id.title_select);

            _titleEditTextClickHandler = (sender, args) =>
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle(_titleSelect.Hint);
                // A checked index of -1 opens the list with no item preselected.
                builder.SetSingleChoiceItems(_titleAdapter, -1, _titleSelectItemHandler);
                builder.Create().Show();

                // Once the dialog has opened, the layout takes the filled-state label and the edit
                // text's own hint is cleared, so the label text is not drawn twice.
                _titleInputLayout.Hint = this.Resources.GetString(Resource.String.title_select_label_filled);
                _titleInputEditText.Hint = "";
            };

            _titleSelect.Click += _titleEditTextClickHandler;
        }
    }

    /// <summary>
    /// Shows a recycler list of repeat entries with dividers and a submit form, and shows the
    /// progress overlay while the view model is busy.
    /// </summary>
    [Activity(
        ResizeableActivity = true,
        Theme = "@style/AppTheme.Forms",
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = Android.Views.SoftInput.StateAlwaysHidden)]
    public class RequestMultipleRepeatsView : MvxAppCompatActivity<RequestMultipleRepeatsViewModel>
    {
        protected BindableHud BindableHud { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.request_multiple_repeats);

            var list = FindViewById<MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView>(Resource.Id.multiple_repeats_list);

            // Turns off focus on the list itself.
            list.Focusable = false;

            list.AddItemDecoration(new SimpleDividerItemDecoration(this));
            SetFont();

            Bind();
        }

        /// <summary>
        /// While any tooltip is visible, Back only runs CloseTooltipsCommand. A later press with no
        /// tooltip showing goes to the default handling and leaves the screen.
        /// </summary>
        public override void OnBackPressed()
        {
            if (this.ViewModel.AreAnyTooltipsVisible)
            {
                this.ViewModel.CloseTooltipsCommand.Execute();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Applies the same asset font to the book reference input, its label layout and the submit
        /// button.
        /// </summary>
        void SetFont()
        {
            var face = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

            FindViewById<TextInputEditText>(Resource.Id.book_reference).SetTypeface(face, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.book_referenceInputLayout).Typeface = face;
            FindViewById<Button>(Resource.Id.submit).SetTypeface(face, TypefaceStyle.Normal);
        }

        /// <summary>
        /// Creates the overlay before the binding set refers to it, so the IsBusy binding has a
        /// target.
        /// </summary>
        void Bind()
        {
            BindableHud = new BindableHud(this);
            var set = this.CreateBindingSet<RequestMultipleRepeatsView, RequestMultipleRepeatsViewModel>();
            set.Bind(this.BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();
        }
    }

    /// <summary>
    /// Unlike the other two screens, it derives from BaseAppCompatActivity and does not create
    /// BindableHud, so the binding below uses the BindableHud provided by that base class.
    /// </summary>
    [Activity(
        ResizeableActivity = true,
        Theme = "@style/AppTheme.Forms",
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = Android.Views.SoftInput.StateAlwaysHidden)]
    public class RequestRepeatView : BaseAppCompatActivity<RequestRepeatViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.request_repeat);

            SetFont();

            var set = this.CreateBindingSet<RequestRepeatView, RequestRepeatViewModel>();
            // Ties overlay visibility to IsBusy; this is the only binding this screen sets up.
            set.Bind(this.BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();
        }

        /// <summary>
        /// Same Back handling as the multiple-repeats screen: the first press closes tooltips, and
        /// a press with none visible leaves.
        /// </summary>
        public override void OnBackPressed()
        {
            if (ViewModel.AreAnyTooltipsVisible)
            {
                ViewModel.CloseTooltipsCommand.Execute();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Applies the font to the yes/no radio buttons, the date and book reference inputs with
        /// their layouts, the offline-appointment checkbox and the submit button. Each id must
        /// exist in request_repeat.
        /// </summary>
        void SetFont()
        {
            var face = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

            FindViewById<RadioButton>(Resource.Id.other_options_yes).Typeface = face;
            FindViewById<RadioButton>(Resource.Id.other_options_no).Typeface = face;
            FindViewById<TextInputEditText>(Resource.Id.date).SetTypeface(face, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.dateInputLayout).Typeface = face;
            FindViewById<TextInputEditText>(Resource.Id.book_reference).SetTypeface(face, TypefaceStyle.Normal);
            FindViewById<TextInputLayout>(Resource.Id.book_referenceInputLayout).Typeface = face;
            FindViewById<Android.Support.V7.Widget.AppCompatCheckBox>(Resource.Id.reset_offline_appointment).Typeface = face;
            FindViewById<Button>(Resource.Id.submit).SetTypeface(face, TypefaceStyle.Normal);
        }
    }
}
