/*
 * Shows a traffic-fine payment screen whose payment area stays hidden until a RefreshTrafficFine
 * message arrives through the MvvmCross messenger, and then reveals it along with a logo. OnCreate
 * binds a busy overlay to the view model's IsBusy, subscribes to the message on the main thread
 * and hides the scroll view, and OnDestroy unsubscribes with the stored token. The logo starts as
 * a default drawable. It is then replaced by bytes cached under the view model's ImageUrl, or else
 * by bytes downloaded from that URL, which are stored through ImageDownloadHelper and decoded into
 * a bitmap.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Helpers;
using Renroren.Models.BillPayment;
using Renroren.ViewModels.BillPayments;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Messenger;

namespace Renroren.Droid.Views.BillPayments
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait,Theme = "@style/AppTheme.Forms", ResizeableActivity = true, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden)]
    public class PayTrafficFineView : MvxActivity<PayTrafficFineViewModel>
    {
        private ImageView ImageLogo;
        private ScrollView _backgroundView;
        private IMvxMessenger _messenger;
        private MvxSubscriptionToken _token;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.PayTrafficFineView);

            BindableHud _HudView = new BindableHud(this);

            var set = this.CreateBindingSet<PayTrafficFineView, PayTrafficFineViewModel>();
            set.Bind(_HudView).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // SubscribeOnMainThread lets OnRefreshView touch views directly, and the token is kept
            // so OnDestroy can remove this exact subscription.
            _token = _messenger.SubscribeOnMainThread<RefreshTrafficFine>(OnRefreshView);
            ImageLogo = FindViewById<ImageView>(Resource.Id.imageLogo);
            _backgroundView = FindViewById<ScrollView>(Resource.Id.backgroundPaymentView);
            // The payment area stays hidden until the first refresh message, so no empty form
            // shows while the view model loads.
            _backgroundView.Visibility = ViewStates.Gone;
        }

        private void OnRefreshView(RefreshTrafficFine message)
        {
            _backgroundView.Visibility = ViewStates.Visible;
            if(!string.IsNullOrWhiteSpace(ViewModel.ImageUrl))
            {
                // The default logo is set before the download starts, so it stays visible while
                // the download runs and remains if the download fails.
                ImageLogo.SetImageResource(Resource.Drawable.logoDefault);
                DownloadImageLogoBackgroundAsync(ViewModel.ImageUrl);
                return;
            }

            ImageLogo.SetImageResource(Resource.Drawable.logoDefault);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _messenger.Unsubscribe<RefreshTrafficFine>(_token);
        }

        /// <summary>
        /// Being async void, this returns to OnRefreshView at its first await and later finishes on
        /// its own, replacing the logo when bytes arrive.
        /// </summary>
        private async void DownloadImageLogoBackgroundAsync(string imageUrl)
        {
            byte[] imageStream = await ImageDownloadHelper.GetObjectFromDatabase(ViewModel.ImageUrl);
            int cachedTimeInHours = 1;

            // A cache hit is decoded straight into the image view, with no network request.
            if (imageStream != null)
            {
                Bitmap imageBitmap = BitmapFactory.DecodeByteArray(imageStream, 0, imageStream.Length);
                ImageLogo.SetImageBitmap(imageBitmap);
                return;
            }

            WebClient _client = new WebClient();
            byte[] bytes = null;

            try
            {
                // This sets the process-wide protocol to TLS 1.2 before the request is made.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                bytes = await _client.DownloadDataTaskAsync(imageUrl);

                // The bytes are stored before decoding, with a value of 1 under the name
                // cachedTimeInHours, so a later refresh for the same URL can take the cache path.
                ImageDownloadHelper.InsertObjectIntoDatabase(ViewModel.ImageUrl, bytes, cachedTimeInHours);
                Bitmap imageBitmap = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
                ImageLogo.SetImageBitmap(imageBitmap);
            }
            catch (TaskCanceledException)
            {
                Console.WriteLine("Task Canceled!");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
    }
}
