/*
 * Text view that swaps its typeface family for a bundled font asset and keeps whatever style its
 * attributes set.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Renroren.Interfaces;
using MvvmCross;
using MvvmCross.Platforms.Android;

namespace Renroren.Droid.Controls
{
    public class RenrorenTextView : TextView
    {
        public RenrorenTextView(Context context) : this(context, null)
        {
        }

        public RenrorenTextView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public RenrorenTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            // The existing style, for example bold from XML, is captured before replacement so the
            // new font keeps it.
            var style = Typeface != null ? Typeface.Style : TypefaceStyle.Normal;
            var type = Typeface.CreateFromAsset(context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
            SetTypeface(type, style);  // Sets default
        }
        /// <summary>
        /// Used when the runtime wraps an existing Java object; this path does not apply the font.
        /// </summary>
        protected RenrorenTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }
    }
}
