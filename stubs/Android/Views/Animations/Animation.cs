// Stand-in for Mono.Android (Android.Views.Animations): animations run to their end at once when a view starts
// them: AnimationStart, ApplyTransformation(1) and AnimationEnd happen before View.StartAnimation returns.
// AnimationUtils.LoadAnimation reads duration/startOffset from the app's embedded anim/<name>.xml.
using System;
using System.Xml.Linq;
using Android.Content;
using Android.Internal;
using Android.Runtime;

namespace Android.Views.Animations
{
    public abstract class Animation : Java.Lang.Object
    {
        protected Animation()
        {
        }

        protected Animation(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<AnimationStartEventArgs> AnimationStart;

        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        public long Duration { get; set; }

        public long StartOffset { get; set; }

        public bool FillAfter { get; set; }

        public bool HasEnded { get; private set; }

        protected virtual void ApplyTransformation(float interpolatedTime, Transformation t)
        {
        }

        public void Cancel()
        {
            // Only HasEnded is set, and AnimationEnd is not raised, unlike the library, which
            // notifies its listener when a started animation is cancelled.
            HasEnded = true;
        }

        internal void RunToEnd()
        {
            HasEnded = false;
            AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
            ApplyTransformation(1f, new Transformation());
            HasEnded = true;
            AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
        }

        public class AnimationStartEventArgs : EventArgs
        {
            public AnimationStartEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }

        public class AnimationEndEventArgs : EventArgs
        {
            public AnimationEndEventArgs(Animation animation)
            {
                Animation = animation;
            }

            public Animation Animation { get; }
        }
    }

    public class AnimationSet : Animation
    {
        /// <summary>
        /// shareInterpolator is ignored, and the set holds no child animations.
        /// </summary>
        public AnimationSet(bool shareInterpolator)
        {
        }
    }

    public class Transformation : Java.Lang.Object
    {
        public float Alpha { get; set; } = 1f;
    }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Context context, int id)
        {
            var table = ResourceTable.Resolve("Animation", id, context)
                ?? throw new Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x} is not an animation of the app's Resource class.");
            // Only duration and startOffset are read, and the alpha, translate or other children
            // of the XML are not built, unlike the library, which loads them into the set.
            var animation = new AnimationSet(true);
            using var stream = table.OpenAnyExtension("anim", table.NameOf("Animation", id));
            if (stream != null)
            {
                XNamespace android = XmlAttributeSet.AndroidNamespace;
                var root = XDocument.Load(stream).Root;
                animation.Duration = long.TryParse((string)root.Attribute(android + "duration"), out var duration) ? duration : 0;
                animation.StartOffset = long.TryParse((string)root.Attribute(android + "startOffset"), out var offset) ? offset : 0;
            }

            return animation;
        }
    }
}
