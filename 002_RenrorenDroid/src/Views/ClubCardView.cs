/*
 * Shows the club card as a title-less, transparent, dialog-style activity and styles its OK button
 * with a font loaded from the app's assets. Each time the activity starts, it plays a shake
 * animation on the card layout if the view model reports that the device was shaken.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Platforms.Android.Views;
using Android.Runtime;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// SingleTop reuses an instance already at the top of the task instead of stacking a second
    /// card screen.
    /// </summary>
    [Activity(ResizeableActivity = true,
        LaunchMode = LaunchMode.SingleTop,
        Theme = "@style/DialogTheme.Transparent",
        WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class ClubCardView : MvxActivity<ClubCardViewModel>
    {
        protected BindableHud BindableHud { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // This must run before SetContentView, because Android rejects window feature requests
            // once content has been added.
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.activity_clubcard_layout);

            Button okayBtn = FindViewById<Button>(Resource.Id.okBtn1);
            Typeface fontType = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
            okayBtn.SetTypeface(fontType, Android.Graphics.TypefaceStyle.Normal);
            
        }

        protected override void OnStart()
        {
            base.OnStart();

            if (ViewModel.WasShaken)
            {
                var mLayout = FindViewById<RelativeLayout>(Resource.Id.clubCardViewLayout);
                var shake = AnimationUtils.LoadAnimation(Android.App.Application.Context,
                    Resource.Animation.shake);
                mLayout.StartAnimation(shake);
            }
        }
    }
}
