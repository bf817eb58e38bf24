/*
 * Transparent, dialog-themed overlay activity that stretches its root layout to the full physical
 * screen and gives two tutorial texts a font from the app's assets. Its two hand layouts are shown
 * or hidden together and positioned from card frames on the view model. Each frame goes through
 * FrameOffsetConverter with a pixel offset parameter and is applied through the "Frame" binding
 * target registered in Setup. Bindings are created once in OnCreate and held in _bindingSet.
 */
using Android.App;
using Android.Content.PM;
using MvvmCross.Platforms.Android.Views;
using Renroren.ViewModels;
using Android.OS;
using Renroren.Droid.Converters;
using Renroren.Droid.Helpers;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using Android.Util;
using Android.Content.Res;
using Android.Views;
using Android.Graphics;

namespace Renroren.Droid
{
    [Activity(Theme = "@style/DialogTheme.Transparent", NoHistory = true, ResizeableActivity = true, WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class TutorialOverlayView : MvxActivity<TutorialOverlayViewModel>
    {
        MvxFluentBindingDescriptionSet<TutorialOverlayView, TutorialOverlayViewModel> _bindingSet;

        RelativeLayout _layout;
        RelativeLayout _rightHandLayout;
        RelativeLayout _leftHandLayout;
        ImageView _rightHand;
        ImageView _leftHand;
        TextView _tutorial_vcc;
        TextView _tutorial_cards;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Window features must be requested before SetContentView, so this order has to stay.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.TutorialOverlay);

            // GetRealSize includes the status and navigation bars, so the overlay covers the whole
            // physical screen, not just the app area.
            Point deviceDimentions = new Point();
            WindowManager.DefaultDisplay.GetRealSize(deviceDimentions);

            _layout = FindViewById<RelativeLayout>(Resource.Id.tutorial_overlay_activity_layout);
            // These are FrameLayout parameters, which the root's parent container must accept; the
            // size is in raw pixels.
            _layout.LayoutParameters = new FrameLayout.LayoutParams(deviceDimentions.X, deviceDimentions.Y);

            _rightHandLayout = FindViewById<RelativeLayout>(Resource.Id.tutorial_hand_right_layout);
            _leftHandLayout = FindViewById<RelativeLayout>(Resource.Id.tutorial_hand_left_layout);

            _rightHand = FindViewById<ImageView>(Resource.Id.tutorial_hand_right);
            _leftHand = FindViewById<ImageView>(Resource.Id.tutorial_hand_left);
            _tutorial_vcc = FindViewById<TextView>(Resource.Id.tutorial_vcc);
            _tutorial_cards = FindViewById<TextView>(Resource.Id.tutorial_cards);

            // Both calls use the views looked up above, so they must run after every FindViewById.
            SetFont();
            Bind();
        }

        private void SetFont()
        {
            Typeface typeface = Android.Graphics.Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
            _tutorial_vcc.SetTypeface(typeface, Android.Graphics.TypefaceStyle.Normal);
            _tutorial_cards.SetTypeface(typeface, Android.Graphics.TypefaceStyle.Normal);
        }

        private void Bind()
        {
            var swypeLayoutHorisontalOffset = -100;
            var swypeLayoutVerticalOffset = -55;
            // The offsets are in dp and converted to pixels for this screen, then truncated by the
            // int cast. At density 2.0, -100 dp becomes -200 px and -55 dp becomes -110 px.
            int swypeLayoutOffsetX = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, swypeLayoutHorisontalOffset, Resources.DisplayMetrics);
            int swypeLayoutOffsetY = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, swypeLayoutVerticalOffset, Resources.DisplayMetrics);

            int cardsLayoutLeftOffset = 34;
            int cardsLayoutTopOffset = 90;

            // At density 2.0 these become 68 px left and 180 px top, positive where the right-hand
            // offsets are negative.
            int cardsLayutLeftOffsetPixles = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, cardsLayoutLeftOffset, Resources.DisplayMetrics);
            int cardsLayutTopOffsetPixels = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, cardsLayoutTopOffset, Resources.DisplayMetrics);

            _bindingSet = this.CreateBindingSet<TutorialOverlayView, TutorialOverlayViewModel>();

            // Both hand layouts follow the same FramesReceived value, so they always appear or
            // hide together.
            _bindingSet.Bind(_rightHandLayout).For(v => v.Visibility).To(vm => vm.FramesReceived).WithConversion(new TutorialVisibilityConverter());
            _bindingSet.Bind(_leftHandLayout).For(v => v.Visibility).To(vm => vm.FramesReceived).WithConversion(new TutorialVisibilityConverter());
            // The right hand tracks ClubCardThumbnailFrame and the left hand tracks
            // SwipableCardFrame, each with its own pixel offsets passed as the converter
            // parameter.
            _bindingSet.Bind(_rightHandLayout).For("Frame").To(vm => vm.ClubCardThumbnailFrame).WithConversion(new FrameOffsetConverter(), new FrameOffsetHelper
            {
                XOffset = swypeLayoutOffsetX,
                YOffset = swypeLayoutOffsetY
            });
            _bindingSet.Bind(_leftHandLayout).For("Frame").To(vm => vm.SwipableCardFrame).WithConversion(new FrameOffsetConverter(), new FrameOffsetHelper
            {
                XOffset = cardsLayutLeftOffsetPixles,
                YOffset = cardsLayutTopOffsetPixels
            });

            // None of the bindings above take effect until Apply is called.
            _bindingSet.Apply();
        }
    }
}
