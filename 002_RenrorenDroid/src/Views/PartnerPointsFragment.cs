/*
 * Although it is named a fragment, this is an activity that shows a list of partner points.
 * OnCreate picks one of three visibility states from the view model, then binds a progress HUD and
 * the IsCustomerDataLoaded flag. The list is not built in OnCreate. It is built when the one-way
 * binding pushes a changed IsCustomerDataLoaded value into the property setter, which calls
 * LoadListView. Taps on rows come back from the adapter as positions and become a call to the
 * partner web page command.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Renroren.Helpers;
using Renroren.Models;
using System.Collections.ObjectModel;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding;

namespace Renroren.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/AppTheme.Forms", WindowSoftInputMode = SoftInput.AdjustResize, ResizeableActivity = true)]
    public class PartnerPointsFragment : BaseActivity<PartnerPointsViewModel>
    {
        SimpleDividerItemDecoration _itemDecoration;
        PartnerPointsListViewAdapter patnerPointsListAdapter;
        private ObservableCollection<Bitmap> _imgList;
        private ImageButton homepageClubcardImage;
        private ScrollView mainContent;
        private bool _isCustomerDataLoaded;

        protected override void OnCreate(Bundle bundle)
        {

            base.OnCreate(bundle);
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.partnerPoints);

            homepageClubcardImage = FindViewById<ImageButton>(Resource.Id.homepage_clubcard_image);
            mainContent = FindViewById<ScrollView>(Resource.Id.main_content);

            // Exactly one of three states applies. With a club card, the scroll content shows.
            // Without one but with a non-blank customer detail response, only the club card image
            // button shows. Otherwise both stay hidden.
            if (ViewModel.HasClubCard)
            {
                mainContent.Visibility = ViewStates.Visible;
                homepageClubcardImage.Visibility = ViewStates.Gone;
            }
            else if (!string.IsNullOrWhiteSpace(ViewModel.CustomerDetailResponse))
            {
                mainContent.Visibility = ViewStates.Gone;
                homepageClubcardImage.Visibility = ViewStates.Visible;
            }
            else
            {
                mainContent.Visibility = ViewStates.Gone;
                homepageClubcardImage.Visibility = ViewStates.Gone;
            }

            BindableHud = new BindableHud(this);

            var set = this.CreateBindingSet<PartnerPointsFragment, PartnerPointsViewModel>();

            set.Bind(BindableHud)
                .For(b => b.Visible)
                .To(vm => vm.IsBusy);

            set.Bind(BindableHud)
              .For(b => b.Message)
              .To(vm => vm.BusyMessage);

            // The binding is one-way, so the ViewModel drives this property. Apply pushes the
            // current value: if it is false, the setter sees no change from the field's default
            // false, and no list is built until the value later becomes true.
            set.Bind(this)
                .For(b => b.IsCustomerDataLoaded)
                .To(vm => vm.IsCustomerDataLoaded)
                .Mode(MvxBindingMode.OneWay);

            set.Apply();
        }

        public bool IsCustomerDataLoaded
        {
            get
            {
                return _isCustomerDataLoaded;
            }

            set
            {
                // The comparison skips repeated equal values. Any real change, to true or to
                // false, rebuilds the adapter and adds another divider decoration.
                if (_isCustomerDataLoaded != value)
                {
                    _isCustomerDataLoaded = value;
                    LoadListView();
                }
            }
        }

        private void LoadListView()
        {
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.patnerPointsListView);


            // The adapter keeps the PartnerPoints collection instance it is given here; if the
            // ViewModel later assigns a new collection to that property, this adapter does not see
            // it.
            patnerPointsListAdapter = new PartnerPointsListViewAdapter(ViewModel.PartnerPoints, this);

            recyclerView.SetAdapter(patnerPointsListAdapter);

            recyclerView.SetLayoutManager(new LinearLayoutManager(this));

            patnerPointsListAdapter.ItemClick += ShoppingCategoryListViewAdapter_ItemClick;

            _itemDecoration =
                new SimpleDividerItemDecoration(this);
            recyclerView.AddItemDecoration(_itemDecoration);
        }
        
        /// <summary>
        /// e is the adapter position sent through the adapter's ItemClick. It is used as an index
        /// into ViewModel.PartnerPoints, which relies on that list matching the rows in the same
        /// order.
        /// </summary>
        private void ShoppingCategoryListViewAdapter_ItemClick(object sender, int e)
        {
            var item = ViewModel.PartnerPoints[e];
            if (item != null)
            {
                ViewModel.PartnerWebPageCommand.Execute(item.PartnerWebPageUrl);
            }
        }
    }
}
