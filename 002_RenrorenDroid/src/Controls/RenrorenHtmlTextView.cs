/*
 * Text view that uses a bundled font asset and renders every text it is given as HTML markup.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Text;
using Android.Text;
using Android.Util;
using Android.Widget;
using Renroren.Interfaces;
using MvvmCross;
using MvvmCross.Platforms.Android;

namespace Renroren.Droid.Controls
{
    public class RenrorenHtmlTextView : TextView
    {
        public RenrorenHtmlTextView(Context context) : this(context, null)
        {
        }

        public RenrorenHtmlTextView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
        {
        }

        public RenrorenHtmlTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            // The style from attributes, such as bold, is read before the family is replaced, so
            // only the typeface changes.
            var style = Typeface != null ? Typeface.Style : TypefaceStyle.Normal;
            var type = Typeface.CreateFromAsset(context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
            SetTypeface(type, style);  // Sets default
        }
        /// <summary>
        /// Used when the runtime wraps an existing Java object; this path applies no font.
        /// </summary>
        protected RenrorenHtmlTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }
        /// <summary>
        /// Each SetText call parses the incoming text with Html.FromHtml, with null treated as an
        /// empty string, so markup characters in the text are taken as HTML.
        /// </summary>
        public override void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            if ((int)Build.VERSION.SdkInt >= 24)
            {
                base.SetText(Html.FromHtml(text?.ToString() ?? string.Empty), type);
            }
            else
            {
                base.SetText(Html.FromHtml(text?.ToString() ?? string.Empty), type);
            }
        }
    }
}
