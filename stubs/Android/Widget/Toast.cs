// Stand-in for Mono.Android (Android.Widget.Toast): Show() records the toast's text on the device
// (Device.Toasts); for a toast with a custom view the texts of its TextViews are recorded, one per line.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        private string _text;

        public Toast(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public View View { get; set; }

        public ToastLength Duration { get; set; }

        public GravityFlags Gravity { get; private set; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(context) { _text = text, Duration = duration };
        }

        public static Toast MakeText(Context context, ICharSequence text, ToastLength duration)
        {
            return MakeText(context, text?.ToString(), duration);
        }

        public static Toast MakeText(Context context, int resId, ToastLength duration)
        {
            return MakeText(context, context.Resources.GetString(resId), duration);
        }

        public void SetText(string text) => _text = text;

        /// <summary>
        /// Only the gravity is kept. The offsets, which place the toast on Android, are ignored.
        /// </summary>
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) => Gravity = gravity;

        public void Show()
        {
            Device.RecordToast(_text ?? TextOf(View));
        }

        /// <summary>
        /// Does nothing here, while on Android it hides the toast. The text that Show recorded
        /// stays recorded.
        /// </summary>
        public void Cancel()
        {
        }

        private static string TextOf(View view)
        {
            var texts = new List<string>();
            Collect(view, texts);
            return string.Join("\n", texts.Where(t => !string.IsNullOrEmpty(t)));
        }

        private static void Collect(View view, List<string> texts)
        {
            if (view is TextView text && text.Visibility == ViewStates.Visible)
            {
                texts.Add(text.Text);
            }

            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    Collect(group.GetChildAt(i), texts);
                }
            }
        }
    }
}
