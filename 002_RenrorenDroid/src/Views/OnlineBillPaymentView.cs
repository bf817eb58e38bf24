/*
 * Shows an online bill payment website inside a WebView, with JavaScript and DOM storage on. When
 * the view model asks for it, a bearer token is sent as an Authorization header on the first load.
 * Two image buttons and the system back key move through the WebView's history, and back leaves
 * the activity only when no history remains. A nested WebViewClient keeps link navigation inside
 * the WebView and hides the loader on page events.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Renroren.ViewModels;
using MvvmCross.Droid.Support.V7.AppCompat;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// NoHistory = false keeps this activity on the back stack, and AdjustResize shrinks the layout
    /// so the keyboard doesn't cover page fields.
    /// </summary>
    [Activity(
        ResizeableActivity = true,
        Theme = "@style/AppTheme.Forms",
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustResize,
        NoHistory = false)]

    public class OnlineBillPaymentView : MvxAppCompatActivity<OnlineBillPaymentViewModel>
    {
        string accessToken;
        ProgressBar loader;
        ImageButton btnProceed;
        ImageButton btnBack;
        WebView webview;

        protected override void OnCreate(Bundle bundle)
        {

            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_onlinebillpayment);

            webview = FindViewById<WebView>(Resource.Id.webview);
            loader = FindViewById<ProgressBar>(Resource.Id.loader);
            loader.Visibility = ViewStates.Gone;

            // An empty dictionary is still passed to LoadUrl when no token is sent.
            Dictionary<string, string> headers = new Dictionary<string, string>();

            // Given a token t, the header value becomes "Bearer t".
            if (ViewModel.SendTokenAsHeader)
            {
                headers.Add("Authorization", "Bearer " + ViewModel.AccessToken);
            }

            webview.Settings.JavaScriptEnabled = true;
            webview.Settings.DomStorageEnabled = true;

            btnProceed = FindViewById<ImageButton>(Resource.Id.btn_proceed);
            // Forward and back do nothing when the WebView has no history in that direction.
            btnProceed.Click += (object sender, EventArgs args) =>
            {
                if (webview.CanGoForward())
                    webview.GoForward();
            };

            btnBack = FindViewById<ImageButton>(Resource.Id.btn_back);
            btnBack.Click += (object sender, EventArgs args) =>
            {
                if (webview.CanGoBack())
                    webview.GoBack();
            };

            webview.ScrollBarStyle = ScrollbarStyles.OutsideInset;
            webview.ScrollbarFadingEnabled = false;

            // The client gets the same header dictionary, loader and view model as the activity.
            webview.SetWebViewClient(new BillPaymentOnlineWebViewClient(headers, loader, this.ViewModel, webview));
            webview.LoadUrl(ViewModel.WebsiteUrl, headers);
        }

        public class BillPaymentOnlineWebViewClient : WebViewClient
        {
            public ProgressBar activityLoader;
            private OnlineBillPaymentViewModel ViewModel;
            WebView _webview;
            public Dictionary<string, string> headers { get; set; }

            public BillPaymentOnlineWebViewClient(Dictionary<string, string> requestHeaders, ProgressBar loader, OnlineBillPaymentViewModel _ViewModel, WebView webview)
            {
                this.headers = requestHeaders;
                this.activityLoader = loader;
                ViewModel = _ViewModel;
                _webview = webview;
            }

            /// <summary>
            /// The loader is kept hidden at page start as well as at page finish.
            /// </summary>
            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);
                activityLoader.Visibility = ViewStates.Gone;
            }

            public override async void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);
                activityLoader.Visibility = ViewStates.Gone;
            }

            /// <summary>
            /// Follows the link in this same WebView, without the header dictionary, so only the
            /// first load carries Authorization. Returning false also lets the WebView continue the
            /// navigation itself.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                view.LoadUrl(request.Url.ToString());
                activityLoader.Visibility = ViewStates.Gone;
                return false;
            }
        }

        /// <summary>
        /// Steps back through page history first, and closes the activity only when none is left.
        /// </summary>
        public override void OnBackPressed()
        {
            if (webview.CanGoBack())
                webview.GoBack();
            else
                base.OnBackPressed();
        }
        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }


    }

}
