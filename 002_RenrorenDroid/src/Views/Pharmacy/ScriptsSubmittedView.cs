/*
 * Portrait-only screen for ScriptsSubmittedViewModel with two bound lists, one for submitted
 * scripts and one for those being processed. Below them are Yes and No radio buttons, and above
 * them a header close button. Choosing an answer fades that button out at once and fades the other
 * after 120 ms. The view model's Yes or No command runs only when the delayed animation ends. The
 * close button runs FinishCommand. Click handlers on the answer buttons are attached in OnCreate
 * and removed in OnDestroy.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Views;

namespace Renroren.Droid.Views.Pharmacy
{
    [Activity(
	ResizeableActivity = true,
        Theme = "@style/AppTheme.Forms",
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize)]
    public class ScriptsSubmittedView : MvxActivity<ScriptsSubmittedViewModel>
    {
        RadioButton _noRadioButton;
        RadioButton _yesRadioButton;
        Animation _fadeZoomOut;
        ImageButton _headerCloseButton;

        protected BindableHud BindableHud { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            base.RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.ScriptsSubmittedLayout);

            var scriptsRecyclerView = FindViewById<MvxRecyclerView>(Resource.Id.scriptsRecyclerView);
            // Neither list takes focus, and each gets its own divider decoration drawn between its
            // rows.
            scriptsRecyclerView.Focusable = false;
            scriptsRecyclerView.AddItemDecoration(new SimpleDividerItemDecoration(this));

            var processingScriptsRecyclerView = FindViewById<MvxRecyclerView>(Resource.Id.processingScriptsRecyclerView);
            processingScriptsRecyclerView.Focusable = false;
            processingScriptsRecyclerView.AddItemDecoration(new SimpleDividerItemDecoration(this));

            // Called after SetContentView because it looks the buttons up by id in the inflated
            // layout.
            this.SetFont();

            _noRadioButton = FindViewById<RadioButton>(Resource.Id.buttonNo);
            _noRadioButton.Click += ButtonNo_Click;

            _yesRadioButton = FindViewById<RadioButton>(Resource.Id.buttonYes);
            _yesRadioButton.Click += ButtonYes_Click;

            _fadeZoomOut = AnimationUtils.LoadAnimation(Application.Context, Resource.Animation.FadeZoomOutAnimation);
            // Uses the same resource as the clicked button's animation, so with this 120 ms delay
            // the shared instance finishes last. Its end event therefore marks both fades as
            // complete.
            _fadeZoomOut.StartOffset = 120;

            _headerCloseButton = FindViewById<ImageButton>(Resource.Id.headerCloseButton);
            _headerCloseButton.Click += delegate
           {
               ViewModel.FinishCommand.Execute();
           };
        }

        protected override void OnDestroy()
        {
            _noRadioButton.Click -= ButtonNo_Click;
            _yesRadioButton.Click -= ButtonYes_Click;

            base.OnDestroy();
        }

        private void SetFont()
        {
            // The asset path matches DroidConstants.FONT. The layout must contain doneButton,
            // buttonNo and buttonYes; if one is missing, the lookup returns null and setting its
            // Typeface throws.
            var tf = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

            var tv = FindViewById<Button>(Resource.Id.doneButton);
            tv.Typeface = tf;

            var buttonNo = FindViewById<RadioButton>(Resource.Id.buttonNo);
            buttonNo.Typeface = tf;

            var buttonYes = FindViewById<RadioButton>(Resource.Id.buttonYes);
            buttonYes.Typeface = tf;
        }

        private void ButtonNo_Click(object sender, EventArgs e)
        {
            var zoomOut = AnimationUtils.LoadAnimation(Application.Context, Resource.Animation.FadeZoomOutAnimation);
            _noRadioButton.StartAnimation(zoomOut);

            // The end handler is attached to the shared delayed animation before that animation
            // starts, so its end event is not missed.
            _fadeZoomOut.AnimationEnd += No_AnimationEnd;
            _yesRadioButton.StartAnimation(_fadeZoomOut);
        }

        private void ButtonYes_Click(object sender, EventArgs e)
        {
            var zoomOut = AnimationUtils.LoadAnimation(Application.Context, Resource.Animation.FadeZoomOutAnimation);
            _yesRadioButton.StartAnimation(zoomOut);

            _fadeZoomOut.AnimationEnd += Yes_AnimationEnd;
            _noRadioButton.StartAnimation(_fadeZoomOut);
        }

        void Yes_AnimationEnd(object sender, Animation.AnimationEndEventArgs e)
        {
            // Detaching first keeps this handler from running again when a later tap reuses the
            // shared animation.
            _fadeZoomOut.AnimationEnd -= Yes_AnimationEnd;
            ViewModel.YesCommand.Execute();
        }

        void No_AnimationEnd(object sender, Animation.AnimationEndEventArgs e)
        {
            _fadeZoomOut.AnimationEnd -= No_AnimationEnd;
            ViewModel.NoCommand.Execute();
        }
    }
}
