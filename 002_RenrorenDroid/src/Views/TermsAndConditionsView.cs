/*
 * Shows the view model's WebsiteUrl in an embedded WebView with JavaScript and DOM storage
 * enabled. The only button closes through CloseDialogCommand. The back key walks the page history
 * first and closes once none is left. The Authorization header goes only with the first load.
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
    public class TermsAndConditionsView : MvxAppCompatActivity<TermsAndConditionsViewModel>
    {
        WebView webview;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_termsandconditions);

            webview = FindViewById<WebView>(Resource.Id.webview);

            Dictionary<string, string> headers = new Dictionary<string, string>();

            // The header depends only on the token: null or empty gives a request without
            // Authorization, and any other value gives "Bearer " followed by the token.
            if (!string.IsNullOrEmpty(ViewModel.AccessToken))
            {
                headers.Add("Authorization", "Bearer " + ViewModel.AccessToken);
            }

            webview.Settings.JavaScriptEnabled = true;
            webview.Settings.DomStorageEnabled = true;

            FindViewById<ImageButton>(Resource.Id.header_close_button).Click += (object sender, EventArgs args) =>
            {
                ViewModel.CloseDialogCommand.Execute(null);
            };

            // A WebViewClient keeps followed links inside this WebView, so they add to the history
            // that OnBackPressed walks.
            webview.SetWebViewClient(new WebViewClient());
            webview.LoadUrl(ViewModel.WebsiteUrl, headers);
        }

        public override void OnBackPressed()
        {
            if (webview.CanGoBack())
                webview.GoBack();
            else
                ViewModel.CloseDialogCommand.Execute(null);
        }
    }
}
