using Android.Content;
using Android.Support.V4.View;
using Android.Util;

namespace Renroren.Droid.Controls
{
    /// <summary>
    /// The pager of the walkthrough pages (pharmacy, ClubCard, promotions).
    /// </summary>
    public class WalkthroughViewPager : ViewPager
    {
        /// <summary>
        /// Only the (context, attrs) constructor exists, which is the one used when inflating from
        /// layout XML.
        /// </summary>
        public WalkthroughViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
