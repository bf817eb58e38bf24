/*
 * Text view with the bundled font of its base class plus underlining.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Renroren.Droid.Controls
{
    public class RenrorenUnderlinedTextView : RenrorenTextView
    {
        public RenrorenUnderlinedTextView(Context context) : this(context, null)
        {
        }

        public RenrorenUnderlinedTextView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public RenrorenUnderlinedTextView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            // OR-ing the flag keeps any paint flags already set and adds only the underline.
            PaintFlags = PaintFlags | PaintFlags.UnderlineText;
        }

        protected RenrorenUnderlinedTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }
    }
}
