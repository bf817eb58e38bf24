/*
 * Animates a circle between two pairs of angles, a top angle and a bottom angle. On each frame it
 * interpolates both angles, writes them to the circle and asks the circle to lay out again.
 */
using Android.Views.Animations;

namespace Renroren.Droid.Views
{
	public class CircleAngleAnimation : Animation
	{
		private Circle circle;

		private float oldAngle;
		private float newAngle;

		private float oldAngleBottom;
		private float newAngleBottom;

		/// <summary>
		/// The starting angles are read from the circle when the animation is constructed, not when
		/// it starts, so changes made to the circle in between are overwritten as the animation
		/// runs.
		/// </summary>
		public CircleAngleAnimation(Circle circle, int newAngle, int bottomNewAngle)
		{
			this.oldAngle = circle.getAngle();
			this.newAngle = newAngle;

			this.oldAngleBottom = circle.getAngleBottom();
			this.newAngleBottom = bottomNewAngle;
			this.circle = circle;
		}

		protected override void ApplyTransformation(float interpolatedTime, Transformation t)
		{
			base.ApplyTransformation(interpolatedTime, t);
			// Linear blend between the captured start angle and the target angle. For example,
			// with old 0, new 270 and interpolatedTime 0.5, the angle is 0 + 270 × 0.5 = 135.
			float angle = oldAngle + ((newAngle - oldAngle) * interpolatedTime);
			float angleBottom = oldAngleBottom + ((newAngleBottom - oldAngleBottom) * interpolatedTime);
			circle.setAngle(angle);
			circle.setAngleBottom(angleBottom);
			circle.RequestLayout();
		}
		

	}
}
