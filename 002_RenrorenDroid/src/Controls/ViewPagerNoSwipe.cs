/*
 * View pager that ignores all touch input, so pages can only be changed from code.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;

namespace Renroren.Droid.Controls
{
    public class ViewPagerNoSwipe : ViewPager
    {
        public ViewPagerNoSwipe(Context context) : base(context)
        {
        }

        public ViewPagerNoSwipe(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewPagerNoSwipe(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        /// <summary>
        /// Returning false here means the pager never takes a gesture away from its children.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev) => false;

        /// <summary>
        /// Returning false means the pager does not consume the touch, so a swipe never moves it to
        /// another page.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e) => false;
    }
}
