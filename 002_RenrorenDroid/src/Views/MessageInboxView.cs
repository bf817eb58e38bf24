/*
 * Shows the notification inbox as a RecyclerView list fed by the view model, with a popup of
 * category filters. OnCreate asks the view model for the history, binds the busy HUD and a two-way
 * IsDataLoaded flag, then SetupView wires up the list and the click handlers. Every filter choice,
 * and every resume after data has loaded, goes through ReloadRecyclerView. It reapplies the filter
 * named by the category label, refreshes the adapter and hides the popup.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;

namespace Renroren.Droid.Views
{
    [Activity(Theme = "@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden, ResizeableActivity = true)]
    public class MessageInboxView : BaseActivity<MessageInboxViewModel>
    {
        /// <summary>
        /// Kept so OnDestroy can dispose it; each LoadListView call replaces it with a new
        /// instance.
        /// </summary>
        SimpleDividerItemDecoration _itemDecoration;
        private MessageInboxListViewAdapter messageInboxListAdapter;
        /// <summary>
        /// Cached in SetupView before LoadListView runs, so the adapter is handed this popup; the
        /// filter button toggles it.
        /// </summary>
        private View popupView;

        bool _isDataLoaded;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            ViewModel.GetNotificationHistory();

            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.MessageInboxView);

            // Configure Hud
            var set = this.CreateBindingSet<MessageInboxView, MessageInboxViewModel>();
            set.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            // Two-way binding lets the view model's IsDataLoaded drive the setter below, so a
            // change to that flag rebuilds the list adapter.
            set.Bind(this).For(b => b.IsDataLoaded).To(vm => vm.IsDataLoaded).Mode(MvvmCross.Binding.MvxBindingMode.TwoWay);
            set.Apply();

            SetupView();
        }

        protected void HidePopupView()
        {
            var popupView = FindViewById<View>(Resource.Id.popupView);
            // Invisible keeps the popup's layout space, unlike Gone.
            popupView.Visibility = ViewStates.Invisible;
        }

        public bool IsDataLoaded
        {
            get
            {
                return _isDataLoaded;
            }
            set
            {
                // Only a real change rebuilds the list, so a repeated binding update with the same
                // value does nothing.
                if (_isDataLoaded != value)
                {
                    _isDataLoaded = value;

                    LoadListView();
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Refreshes on return to the screen only once a first load has happened; before that,
            // the request made in OnCreate is still the latest one.
            if (IsDataLoaded)
            {
                ViewModel.GetNotificationHistory();

                // The reload is deferred by 250 ms after the new request starts; the continuation
                // may run off the UI thread, which ReloadRecyclerView handles by posting its work
                // to it.
                Task.Delay(250).ContinueWith(t =>
                {
                    ReloadRecyclerView();
                });
            }
        }

        private void LoadListView()
        {
            var categoryTextView = FindViewById<RenrorenTextView>(Resource.Id.categoryTextView);

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.MessageInboxView);

            // A new decoration and a new adapter are made on every call, and the adapter is handed
            // the view model, category label and popup view.
            _itemDecoration = new SimpleDividerItemDecoration(this);
            recyclerView.AddItemDecoration(_itemDecoration);

            this.messageInboxListAdapter = new MessageInboxListViewAdapter(this, ViewModel, categoryTextView, popupView);
            recyclerView.SetAdapter(this.messageInboxListAdapter);

            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
        }

        protected void SetupView()
        {
            this.popupView = FindViewById<View>(Resource.Id.popupView);
            this.LoadListView();

            var imageButton = FindViewById<ImageButton>(Resource.Id.FilterButton);

            var categoryTextView = FindViewById<RenrorenTextView>(Resource.Id.categoryTextView);
            var filterNotificationPharmacy = FindViewById<RenrorenTextView>(Resource.Id.filterNotificationPharmacy);
            var filterNotificationClubcard = FindViewById<RenrorenTextView>(Resource.Id.filterNotificationClubcard);
            var filterNotificationPromotions = FindViewById<RenrorenTextView>(Resource.Id.filterNotificationPromotions);
            var filterNotificationGeneral = FindViewById<RenrorenTextView>(Resource.Id.filterNotificationGeneral);
            var filterNotificationAll = FindViewById<RenrorenTextView>(Resource.Id.filterNotificationAll);

            // Toggles the filter popup; BringToFront keeps it drawn above the list where they
            // overlap.
            imageButton.Click += (e, o) => {
                if (popupView.Visibility == ViewStates.Visible)
                {
                    popupView.Visibility = ViewStates.Invisible;
                }
                else
                {
                    popupView.Visibility = ViewStates.Visible;
                }

                popupView.BringToFront();
            };

            // Each category handler shows the label in its own colour and filters by the label
            // text, then reloads, which filters again with the same text and closes the popup.
            filterNotificationPharmacy.Click += (e, o) => {
                categoryTextView.Visibility = ViewStates.Visible;
                categoryTextView.Text = "Pharmacy";
                categoryTextView.SetBackgroundColor(Color.ParseColor("#8DC63F"));
                ViewModel.FilterMessageList(categoryTextView.Text);
                ReloadRecyclerView();
            };

            filterNotificationClubcard.Click += (e, o) => {
                categoryTextView.Visibility = ViewStates.Visible;
                categoryTextView.Text = "ClubCard";
                categoryTextView.SetBackgroundColor(Color.ParseColor("#005BAA"));
                ViewModel.FilterMessageList(categoryTextView.Text);
                ReloadRecyclerView();
            };

            filterNotificationPromotions.Click += (e, o) => {
                categoryTextView.Visibility = ViewStates.Visible;
                categoryTextView.Text = "Promotions";
                categoryTextView.SetBackgroundColor(Color.ParseColor("#FFE31839"));
                ViewModel.FilterMessageList(categoryTextView.Text);
                ReloadRecyclerView();
            };

            filterNotificationGeneral.Click += (e, o) => {
                categoryTextView.Visibility = ViewStates.Visible;
                categoryTextView.Text = "General";
                categoryTextView.SetBackgroundColor(Color.ParseColor("#888888"));
                ViewModel.FilterMessageList(categoryTextView.Text);
                ReloadRecyclerView();
            };

            filterNotificationAll.Click += (e, o) => {
                // Hides the label and clears its text, so later reloads also pass this cleared
                // value as the filter.
                categoryTextView.Visibility = ViewStates.Invisible;
                categoryTextView.Text = "";
                ViewModel.FilterMessageList(categoryTextView.Text);
                ReloadRecyclerView();
            };
        }

        protected void ReloadRecyclerView() 
        {
            // The filter is read from the label's text, so a refresh after resume keeps whichever
            // category was chosen last.
            var categoryTextView = FindViewById<RenrorenTextView>(Resource.Id.categoryTextView);

            // Posting to the UI thread is needed because OnResume calls this from a delayed task
            // continuation, and adapter notifications must run on the UI thread.
            RunOnUiThread(() =>
            {
                ViewModel.FilterMessageList(categoryTextView.Text);
                messageInboxListAdapter.NotifyDataSetChanged();
                HidePopupView();
            });
        }

        protected override void OnDestroy()
        {
            // Only the most recent decoration is held in the field, so that is the one disposed.
            _itemDecoration.Dispose();

            base.OnDestroy();
        }
    }
}
