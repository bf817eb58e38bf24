/*
 * Base for walkthrough pager pages that, once the page has been laid out, places two connector
 * lines between the side icons and the central pharmacy icon, shrinks padding so the content needs
 * less scrolling, and plays entrance animations. Subclasses set AnimateOnFirstRun and ScrollViewId
 * in OnCreateView, which runs before OnActivityCreated reads them. The animation plays again
 * whenever a resumed page is made visible by the pager.
 */
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V4;
using Renroren.Droid.Controls;
using Renroren.Droid.Helpers;
using Renroren.ViewModels;
using View = Android.Views.View;

namespace Renroren.Droid.Views
{
    public abstract class WalkthroughBaseFragment<TViewModel> : MvxFragment<TViewModel> where TViewModel : BaseViewModel<object>
	{
		/// <summary>
		/// When true, the entrance animation also plays right after the first layout instead of
		/// waiting for SetMenuVisibility.
		/// </summary>
		protected bool AnimateOnFirstRun { get; set; }
		/// <summary>
		/// Resource id of the page's ScrollView, used to measure how far the content overflows.
		/// </summary>
		protected int ScrollViewId { get; set; }

		public override void OnActivityCreated(Android.OS.Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
			// Posting defers the work until after the layout pass, so icon sizes and positions are
			// real rather than zero.
			View.Post(() =>
			{
				var walkthroughHeaderIcon = View.FindViewById<ImageView>(Resource.Id.walkthroughHeaderIcon);
				var walkthroughScriptsIcon = View.FindViewById<ImageView>(Resource.Id.walkthroughScriptsIcon);
				var pharmacyHeaderIcon = View.FindViewById<ImageView>(Resource.Id.pharmacyHeaderIcon);
				var pharmacyCenterX = pharmacyHeaderIcon.Width / 2;
				// The vertical centre adds 30dp to the icon height before halving; for example an
				// 80px icon with 30dp as 60px gives 70px.
				var pharmacyCenterY = (pharmacyHeaderIcon.Height + UiHelper.ConvertDpToPixels(30, Resources)) / 2;
				var verticalSpacing = UiHelper.ConvertDpToPixels(50, Resources);
				var leftIconCenterX = walkthroughHeaderIcon.Left + walkthroughHeaderIcon.Width / 2;
				var leftIconCenterY = walkthroughHeaderIcon.Top + walkthroughHeaderIcon.Height / 2 + verticalSpacing;
				// The left line spans from the left icon's centre to the pharmacy centre: a 200px
				// pharmacy icon (centre 100) and a left icon at Left 10, Width 40 (centre 30) give
				// 70px.
				var leftLineWidth = pharmacyCenterX - leftIconCenterX;
				var leftLineHeight = pharmacyCenterY + walkthroughHeaderIcon.Height / 2;
				PositionLine<WalkthroughLeftLineView>(Resource.Id.leftLineView, leftIconCenterX, leftIconCenterY, leftLineWidth, leftLineHeight);

				var rightIconCenterX = walkthroughScriptsIcon.Left + walkthroughScriptsIcon.Width / 2;
				var rightIconCenterY = walkthroughScriptsIcon.Top + walkthroughScriptsIcon.Height / 2 + verticalSpacing;
				var rightLineWidth = rightIconCenterX - pharmacyCenterX;
				var rightLineHeight = pharmacyCenterY + walkthroughScriptsIcon.Height / 2;
				PositionLine<WalkthroughRightLineView>(Resource.Id.rightLineView, pharmacyCenterX, rightIconCenterY, rightLineWidth, rightLineHeight);
			    ReducePaddingToReduceScrolling();

				if (AnimateOnFirstRun)
				{
					Animate();
				}
			});
		}

		public override void SetMenuVisibility(bool menuVisible)
		{
			base.SetMenuVisibility(menuVisible);
			// The pager adapter calls this when a page becomes the current one; IsResumed limits
			// the replay to a page that is already running.
			if (IsResumed && menuVisible)
			{
				Animate();
			}
		}

		protected void PositionLine<T>(int lineViewId, float x, float y, int width, int height) where T : WalkthroughLineView
		{
			var lineView = View.FindViewById<T>(lineViewId);
			lineView.SetX(x);
			lineView.SetY(y);
			lineView.LayoutParameters.Width = width;
			lineView.LayoutParameters.Height = height;
		}

		protected void Animate()
		{
			// Loads fresh animation instances on each call; one fade instance is shared by both
			// lines and the footer so the three run in step.
			var textAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(Context, Resource.Animation.upwards_fade_in);
			var buttonAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(Context, Resource.Animation.upwards_fade_in_long);
			var lineViewAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(Context, Resource.Animation.fade_focus_in);
			var pharmacyIconAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(Context, Resource.Animation.zoom_focus_in);
			var leftIconAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(Context, Resource.Animation.left_focus_in);
			var rightIconAnimation = Android.Views.Animations.AnimationUtils.LoadAnimation(Context, Resource.Animation.right_focus_in);
			var pharmacyHeaderIcon = View.FindViewById<ImageView>(Resource.Id.pharmacyHeaderIcon);
			var walkthroughHeaderIcon = View.FindViewById<ImageView>(Resource.Id.walkthroughHeaderIcon);
			var walkthroughScriptsIcon = View.FindViewById<ImageView>(Resource.Id.walkthroughScriptsIcon);
			var leftLineView = View.FindViewById<WalkthroughLeftLineView>(Resource.Id.leftLineView);
			var rightLineView = View.FindViewById<WalkthroughRightLineView>(Resource.Id.rightLineView);
			var headerTitle = View.FindViewById<TextView>(Resource.Id.headerTitle);
			var detailText = View.FindViewById<TextView>(Resource.Id.detailText);
			var footerBox = View.FindViewById<View>(Resource.Id.footerBox);
			pharmacyHeaderIcon.StartAnimation(pharmacyIconAnimation);
			walkthroughHeaderIcon.StartAnimation(leftIconAnimation);
			walkthroughScriptsIcon.StartAnimation(rightIconAnimation);
			leftLineView.StartAnimation(lineViewAnimation);
			rightLineView.StartAnimation(lineViewAnimation);
			footerBox.StartAnimation(lineViewAnimation);
			headerTitle.StartAnimation(textAnimation);
			detailText.StartAnimation(buttonAnimation);
		}

        private void ReducePaddingToReduceScrolling()
        {
            var scrollView = View.FindViewById<ScrollView>(ScrollViewId);
            // Overflow is the content height minus the scroll view's height less its bottom
            // padding; e.g. 1000px content, a 900px view and no padding give 100.
            var availableHeight = scrollView.GetChildAt(0).MeasuredHeight - (scrollView.MeasuredHeight - scrollView.PaddingBottom);

            if (availableHeight > 0)
            {
                var bodyLayout = View.FindViewById<FrameLayout>(Resource.Id.bodyLayout);
                var reducibleTopPadding = bodyLayout.PaddingTop;
                var minimumTopPadding = UiHelper.ConvertDpToPixels(20, Resources);
                var minimumBottomPadding = minimumTopPadding;
                // Top padding absorbs the overflow but not below 20dp; with 20dp as 40px, 150px
                // padding and 100px overflow leave top 50 and bottom 40.
                var newTopPadding = reducibleTopPadding - availableHeight;
                if (newTopPadding < minimumTopPadding)
                {
                    newTopPadding = minimumTopPadding;
                    minimumBottomPadding = 0;
                    availableHeight -= minimumTopPadding;
                }
                bodyLayout.SetPadding(0, newTopPadding, 0,minimumBottomPadding );
                availableHeight -= (reducibleTopPadding - newTopPadding);
                if (availableHeight > 0)
                {
                    var blueBox = View.FindViewById(Resource.Id.footerBox);
                    // Remaining overflow shrinks the footer's margins: 10dp each if more than 20dp
                    // remains, otherwise 20dp minus half the remainder rounded, so 20px left with
                    // 40px gives margins of 30px.
                    var availableHeightForBlueBox = availableHeight > minimumTopPadding ? minimumTopPadding / 2 :
                         minimumTopPadding - (int)((availableHeight / 2.0f) + 0.5);
                    availableHeight -= (availableHeightForBlueBox * 2);
                    var layoutParams = (ViewGroup.MarginLayoutParams)blueBox.LayoutParameters;
                    layoutParams.SetMargins(0, availableHeightForBlueBox, 0, availableHeightForBlueBox);
                }
            }
        }
    }
}
