/*
 * An MvvmCross activity where the user enters one or more children, each with a gender spinner and
 * a date field. It also shows a RecyclerView of child rows. OnCreate wires the add-child button,
 * then builds the list, spinner and date field. Each tap of that button runs the view model's add
 * command and repeats those three setup steps. The activity and its adapter share the same
 * addChildData collection, so a row removed inside the adapter is also gone from the activity's
 * list. Dates cross between DateTime and the Android dialog with a one-month offset, because the
 * dialog counts months from zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Renroren.ViewModels.BabyClub;
using MvvmCross.Platforms.Android.Views;

namespace Renroren.Droid.Views.BabyClub
{
    /// <summary>
    /// Portrait only, keyboard hidden on entry, and the window pans rather than resizes when the
    /// keyboard opens.
    /// </summary>
    [Activity(ResizeableActivity = true, Theme = "@style/AppTheme.Forms", WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustPan, ScreenOrientation = ScreenOrientation.Portrait)]
    public class OptInAlreadyPregnantView : MvxActivity<OptInAlreadyPregnantViewModel>, DatePickerDialog.IOnDateSetListener
    {
        //Spinner
        private List<KeyValuePair<object, object>> genderList;

        //DateSelect
        private EditText _dateSelect;
        /// <summary>
        /// A new dialog is created on every tap of the date field, so this holds only the latest
        /// one, which OnDestroy disposes.
        /// </summary>
        private DatePickerDialog _datePicker;
        /// <summary>
        /// The handler is kept so a later call to DobOrExcpectedDateInit can detach it before
        /// attaching a fresh one. Without that, each added child would stack another handler and
        /// one tap would open several dialogs.
        /// </summary>
        private EventHandler _dateSelectClickHandler;

        //Add Child
        RecyclerView _addChildRecyclerView;
        AddChildRecyclerViewAdapter _addChildRecyclerViewAdapter;
        RecyclerView.LayoutManager _addChildLayoutManager;
        /// <summary>
        /// This is the one list the adapter reads, and its Count before each add becomes the new
        /// row's ChildNumber.
        /// </summary>
        ObservableCollection<AddChildModel> addChildData = new ObservableCollection<AddChildModel>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The no-title feature has to be requested before SetContentView, which Android
            // rejects once content is set.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.activity_optinalreadypregnantview);

            // The button is wired before SetupView, and SetupView adds the first row, so the list
            // opens with exactly one child.
            AddChildBtnInit();
            SetupView();
            SpinnerInit();
            DobOrExcpectedDateInit();
        }

        /// <summary>
        /// The spinner labels are the Keys of genderList, in the order Not sure yet, Boy, Girl; the
        /// Values are single spaces and are not read here.
        /// </summary>
        private void SpinnerInit()
        {
            genderList = new List<KeyValuePair<object, object>>();
            genderList.Add(new KeyValuePair<object, object>("Not sure yet", " "));
            genderList.Add(new KeyValuePair<object, object>("Boy", " "));
            genderList.Add(new KeyValuePair<object, object>("Girl", " "));

            var genderList_stringArray = new List<string>();
            foreach (KeyValuePair<object, object> pair in genderList)
            {
                genderList_stringArray.Add(pair.Key.ToString());
            }

            var adapter = new ArrayAdapter<string>(
                this,
                Android.Resource.Layout.SimpleSpinnerItem,
                genderList_stringArray
            );

            var spinner = FindViewById<Spinner>(Resource.Id.spinner);
            spinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(spinner_ItemSelected);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spinner.Adapter = adapter;

        }

        private void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var spinner = (Spinner)sender;
        }

        /// <summary>
        /// Can run many times, once at start and again after each added child, so it must keep
        /// exactly one click handler on the field.
        /// </summary>
        private void DobOrExcpectedDateInit()
        {
            // Detaches the handler from the previous call; on the first call both fields are null
            // and this is skipped.
            if (_dateSelect != null && _dateSelectClickHandler != null)
                _dateSelect.Click -= _dateSelectClickHandler;
            _dateSelect = FindViewById<EditText>(Resource.Id.dateSelect);
            _dateSelectClickHandler = (object sender, EventArgs args) =>
            {
                // Empty or unparsable text falls back to today. The month is passed as Month - 1
                // because the dialog is zero-based, so a parsed month of 3 opens the dialog at
                // index 2.
                if (!DateTime.TryParse(_dateSelect.Text, out DateTime dateTime))
                    dateTime = DateTime.Today;

                // Initialize the datepicker
                _datePicker = new DatePickerDialog(this, this, dateTime.Year, dateTime.Month - 1, dateTime.Day);
                _datePicker.Show();
            };

            _dateSelect.Click += _dateSelectClickHandler;
        }

        protected override void OnDestroy()
        {
            if (_datePicker != null)
                _datePicker.Dispose();

            base.OnDestroy();
        }

        /// <summary>
        /// The dialog reports zero-based months, so month 0 becomes 1 (January) before the date
        /// reaches ViewModel.DobOrExpectedDate.
        /// </summary>
        public void OnDateSet(DatePicker view, int year, int month, int dayOfMonth)
        {
            DateTime selectedDate = new DateTime(year, month + 1, dayOfMonth);
            ViewModel.DobOrExpectedDate = selectedDate;
        }

        //AddChild
        void AddChildBtnInit()
        {
            TextView btnAddChild = FindViewById<TextView>(Resource.Id.btn_addChild);
            // The handler starts AddChildView without awaiting it, so the rebuild steps run
            // whenever the command's task completes.
            btnAddChild.Click += async (object sender, EventArgs e) =>
            {
                AddChildView();
            };
        }

        /// <summary>
        /// The command runs first. Then one row is appended, a new adapter is attached, and the
        /// spinner and date field are set up again.
        /// </summary>
        async Task AddChildView()
        {
            await ViewModel.AddAnotherChildCommand.ExecuteAsync(null);
            SetupView();
            SpinnerInit();
            DobOrExcpectedDateInit();
        }

        /// <summary>
        /// Appends exactly one row whose ChildNumber is the count before the add, so the first row
        /// gets 0 and the second gets 1. It then replaces the layout manager and adapter, both over
        /// the same collection.
        /// </summary>
        void SetupView()
        {
            AddChildModel addChild = new AddChildModel
            {
                ChildNumber = addChildData.Count
            };
            addChildData.Add(addChild);

            _addChildRecyclerView = FindViewById<RecyclerView>(Resource.Id.recylerView__addChildDetail);
            _addChildRecyclerView.HasFixedSize = true;
            _addChildLayoutManager = new LinearLayoutManager(this);
            _addChildRecyclerView.SetLayoutManager(_addChildLayoutManager);
            _addChildRecyclerViewAdapter = new AddChildRecyclerViewAdapter(addChildData);
            _addChildRecyclerView.SetAdapter(_addChildRecyclerViewAdapter);
        }

        //recycleView
        public class AddChildRecyclerViewAdapter : RecyclerView.Adapter
        {
            Context mContext;
            ObservableCollection<AddChildModel> addChildData = new ObservableCollection<AddChildModel>();
            /// <summary>
            /// Stores the caller's collection reference, so removals made here change the
            /// activity's addChildData.
            /// </summary>
            public AddChildRecyclerViewAdapter(ObservableCollection<AddChildModel> _addChildData)
            {

                this.addChildData = _addChildData;

            }

            public override int ItemCount
            {
                get
                {

                    // A null collection still reports one row; otherwise the row count equals the
                    // collection size.
                    return (addChildData == null) ? 1 : addChildData.Count;

                }
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                AddChildRecyclerViewHolder viewHolder = holder as AddChildRecyclerViewHolder;

                viewHolder.ChildNumberText.Text = addChildData[position].ChildNumber.ToString();

                // With a single row, both the number and the remove button are hidden, so the last
                // child cannot be removed.
                if (addChildData.Count == 1)
                {
                    viewHolder.ChildNumberText.Visibility = ViewStates.Gone;
                    viewHolder.BtnRemoveChild.Visibility = ViewStates.Gone;
                }


                // Holders are recycled, so the previously bound handler is removed first. This
                // keeps one tap removing one row.
                if (viewHolder.RemoveChildClickHandler != null)
                    viewHolder.BtnRemoveChild.Click -= viewHolder.RemoveChildClickHandler;
                viewHolder.RemoveChildClickHandler = (object o, EventArgs e) =>
                {
                    // The position is read at tap time, not captured at bind time, because earlier
                    // removals shift positions. NoPosition means the holder is no longer attached
                    // to data.
                    int currentPosition = viewHolder.AdapterPosition;
                    if (currentPosition == RecyclerView.NoPosition)
                        return;

                    addChildData.Remove(addChildData[currentPosition]);
                    // Sums ChildNumber over the remaining rows and writes the sum into the tapped
                    // holder. For example, rows 0, 1, 2 with row 1 removed give 0 + 2 = 2.
                    int childnumberEntity = 0;
                    foreach (AddChildModel entity in addChildData)
                    {
                        childnumberEntity = childnumberEntity + entity.ChildNumber;
                    }
                    viewHolder.ChildNumberText.Text = childnumberEntity.ToString() == null ? "" : childnumberEntity.ToString();

                    NotifyItemRemoved(currentPosition);
                };
                viewHolder.BtnRemoveChild.Click += viewHolder.RemoveChildClickHandler;

            }

            /// <summary>
            /// Each holder inflates its own itemview_addchild row without attaching it to the
            /// parent, since RecyclerView attaches it.
            /// </summary>
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.itemview_addchild, parent, false);

                return new AddChildRecyclerViewHolder(view);
            }
        }

        /// <summary>
        /// Caches the row's two text views plus the remove handler currently bound, so
        /// OnBindViewHolder can detach it on rebind.
        /// </summary>
        public class AddChildRecyclerViewHolder : RecyclerView.ViewHolder
        {
            public Controls.RenrorenTextView BtnRemoveChild { get; set; }
            public Controls.RenrorenTextView ChildNumberText { get; set; }
            public EventHandler RemoveChildClickHandler { get; set; }
           

            public AddChildRecyclerViewHolder(View itemview)
                   : base(itemview)
            {
                BtnRemoveChild = itemview.FindViewById<Controls.RenrorenTextView>(Resource.Id.btn_removechild);
                ChildNumberText = itemview.FindViewById<Controls.RenrorenTextView>(Resource.Id.childnumber);
                
                
            }

        }

        public class AddChildModel
        {
            public int ChildNumber { get; set; }
        }

    }
}
