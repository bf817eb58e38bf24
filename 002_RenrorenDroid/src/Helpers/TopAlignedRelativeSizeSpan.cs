/*
 * Span that shrinks text by a proportion and shifts its baseline so the smaller text lines up with
 * the top of full-size text rather than its baseline.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;

namespace Renroren.Droid.Helpers
{
    public class TopAlignedRelativeSizeSpan : RelativeSizeSpan
    {
        private readonly float _proportion;

        public TopAlignedRelativeSizeSpan(float proportion)
            : base(proportion)
        {
            _proportion = proportion;
        }

        public TopAlignedRelativeSizeSpan(Parcel src)
            : base(src)
        {
        }

        protected TopAlignedRelativeSizeSpan(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Draw and measure use the same adjustment, so the measured layout matches what is drawn.
        /// </summary>
        public override void UpdateDrawState(TextPaint ds)
        {
            this.UpdateAnyState(ds);
        }

        public override void UpdateMeasureState(TextPaint ds)
        {
            this.UpdateAnyState(ds);
        }

        private void UpdateAnyState(TextPaint ds)
        {
            var bounds = new Rect();
            // The height of "1A" is measured before and after scaling, and the difference goes
            // into BaselineShift; for example, a height of 20 at proportion 0.5 gives about 10, so
            // the shift is about -10.
            ds.GetTextBounds("1A", 0, 2, bounds);
            var shift = bounds.Top - bounds.Bottom;
            ds.TextSize *= this._proportion;
            ds.GetTextBounds("1A", 0, 2, bounds);
            shift += bounds.Bottom - bounds.Top;
            ds.BaselineShift += shift;
        }
    }
}
