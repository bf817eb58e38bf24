/*
 * Shows a dialog-styled, untitled screen for a denied permission, with two buttons. The settings
 * button opens the system app-details page for this app's own package, where permissions can be
 * changed. The close button hands off to the view model's CloseViewCommand. Both buttons use the
 * same font, loaded from the app assets.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Renroren.Droid.Views.AlertView
{
    [Activity(Label = "DenyPermissionView", Theme = "@style/DialogTheme.Transparent",
    WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden,
    ResizeableActivity = true)]
    public class DenyPermissionView :MvvmCross.Platforms.Android.Views.MvxActivity<Renroren.ViewModels.AlertViewModel.DenyPermissionViewModel>
    {
        #region #1. Available Variables
       
        #endregion

        #region #2. Override Methods

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The no-title feature is requested before SetContentView, because Android rejects
            // window feature requests once content has been set.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.deny_permission_alert_view);
            Button settingButton = FindViewById<Button>(Resource.Id.setting);

            Typeface tf = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
            settingButton.SetTypeface(tf, TypefaceStyle.Normal);

            settingButton.Click += (sender, e) =>
            {
                Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                  // The "package:" scheme followed by the package name points the settings screen
                  // at this app's entry rather than a general list.
                  Android.Net.Uri uri = Android.Net.Uri.Parse("package:" + Application.Context.PackageName);
                  intent.SetData(uri);
                  StartActivity(intent);
            };


            Button closeButton = FindViewById<Button>(Resource.Id.close_view);
            closeButton.SetBackgroundColor(Color.LightGray);
            closeButton.Click += delegate
            {
                // Closing is done by the view model's command, not by finishing the activity here.
                this.ViewModel.CloseViewCommand.Execute();
            };

            Typeface tfClose = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
            closeButton.SetTypeface(tfClose, TypefaceStyle.Normal);
        }

        
        #endregion
        #region #3. Helper Classes


        #endregion
    }
}
