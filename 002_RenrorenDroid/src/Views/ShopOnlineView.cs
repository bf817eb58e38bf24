/*
 * Shows the view model's WebsiteUrl in an embedded WebView with JavaScript and DOM storage
 * enabled. When SendTokenAsHeader is set, it sends the access token as a bearer Authorization
 * header. Headers given to LoadUrl go only with that first load, not with pages reached
 * afterwards. The forward and back buttons move through the WebView's history. The close button,
 * and a back press with no history left, run CloseDialogCommand.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using Renroren.ViewModels;

namespace Renroren.Droid.Views
{
    [Activity(
        ResizeableActivity = true,
        Theme = "@style/AppTheme.Forms",
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustResize,
        NoHistory = false)]
    public class ShopOnlineView : MvxAppCompatActivity<ShopOnlineViewModel>
    {
        /// <summary>
        /// A field because OnBackPressed uses the same WebView after OnCreate.
        /// </summary>
        WebView webview;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_shoponline);

            webview = FindViewById<WebView>(Resource.Id.webview);
            // The loader is hidden at once, and nothing in this class shows it again.
            var loader = FindViewById<ProgressBar>(Resource.Id.loader);
            loader.Visibility = ViewStates.Gone;

            Dictionary<string, string> headers = new Dictionary<string, string>();

            if (ViewModel.SendTokenAsHeader)
            {
                headers.Add("Authorization", "Bearer " + ViewModel.AccessToken);
            }

            webview.Settings.JavaScriptEnabled = true;
            webview.Settings.DomStorageEnabled = true;

            FindViewById<ImageButton>(Resource.Id.btn_proceed).Click += (object sender, EventArgs args) =>
            {
                if (webview.CanGoForward())
                    webview.GoForward();
            };

            FindViewById<ImageButton>(Resource.Id.btn_back).Click += (object sender, EventArgs args) =>
            {
                if (webview.CanGoBack())
                    webview.GoBack();
            };

            FindViewById<ImageButton>(Resource.Id.header_close_button).Click += (object sender, EventArgs args) =>
            {
                ViewModel.CloseDialogCommand.Execute(null);
            };

            // With a WebViewClient set, links load inside this WebView instead of opening an
            // outside browser, so they build the history that the buttons use.
            webview.SetWebViewClient(new WebViewClient());
            webview.LoadUrl(ViewModel.WebsiteUrl, headers);
        }

        /// <summary>
        /// For example, after following two links, two back presses return to the first page and a
        /// third runs the close command.
        /// </summary>
        public override void OnBackPressed()
        {
            if (webview.CanGoBack())
                webview.GoBack();
            else
                ViewModel.CloseDialogCommand.Execute(null);
        }
    }
}
