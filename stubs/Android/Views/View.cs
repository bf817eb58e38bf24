// Stand-in for Mono.Android (Android.Views.View): a view keeps its state (id, visibility, enabled, selected,
// layout params, padding, background, animation) in memory; nothing is drawn. PerformClick raises Click, as a tap
// would; a tap (PerformClick, PerformLongClick) is delivered on the main thread of the view's app: called from another
// thread it runs there and returns when done. Post runs the action at once on the main thread and posts it there
// from another thread. FindViewById tells the device about ids it finds no view for (Device.MissedViewIds).
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Internal;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        private ViewStates _visibility = ViewStates.Visible;

        public View(Context context)
        {
            Context = context;
        }

        // Like Android's, the constructors taking attributes apply them (id, visibility, enabled, content
        // description, text, hint, checked, src) before the subclass constructor bodies run.
        public View(Context context, IAttributeSet attrs) : this(context)
        {
            ViewAttributes.Apply(this, attrs);
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
        {
            ViewAttributes.Apply(this, attrs);
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public Context Context { get; private set; }

        public Resources Resources => Context?.Resources;

        public virtual int Id { get; set; } = NoId;

        public const int NoId = -1;

        public Java.Lang.Object Tag { get; set; }

        public string ContentDescription { get; set; }

        public IViewParent Parent { get; internal set; }

        public ViewStates Visibility
        {
            get => _visibility;
            set => _visibility = value;
        }

        public virtual bool Enabled { get; set; } = true;

        public bool Focusable { get; set; }

        public bool FocusableInTouchMode { get; set; }

        public bool Clickable { get; set; }

        public virtual bool Selected { get; set; }

        public bool IsFocused { get; private set; }

        /// <summary>
        /// A view with no parent counts as shown here if it is visible, whereas Android's IsShown
        /// returns false for a view that is not attached to a window.
        /// </summary>
        public bool IsShown => _visibility == ViewStates.Visible && (Parent is not View parent || parent.IsShown);

        public float Alpha { get; set; } = 1f;

        public float Rotation { get; set; }

        public float TranslationX { get; set; }

        public float TranslationY { get; set; }

        public float ScaleX { get; set; } = 1f;

        public float ScaleY { get; set; } = 1f;

        /// <summary>
        /// X and Y are stored on their own here, while in Android X is Left plus TranslationX and
        /// setting X changes TranslationX.
        /// </summary>
        public float X { get; set; }

        public float Y { get; set; }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width => Right - Left;

        public int Height => Bottom - Top;

        /// <summary>
        /// The measured size is the laid-out size here, whereas Android keeps the result of
        /// OnMeasure apart from it.
        /// </summary>
        public int MeasuredWidth => Width;

        public int MeasuredHeight => Height;

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Drawable Background { get; set; }

        public int BackgroundResourceId { get; private set; }

        public bool NestedScrollingEnabled { get; set; } = true;

        public ScrollbarStyles ScrollBarStyle { get; set; }

        public bool ScrollbarFadingEnabled { get; set; } = true;

        public bool VerticalScrollBarEnabled { get; set; } = true;

        public Animation Animation { get; private set; }

        public View RootView => Parent is View parent ? parent.RootView : this;

        public bool HasOnClickListeners => Click != null;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public virtual void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        public virtual void SetBackgroundResource(int resid)
        {
            BackgroundResourceId = resid;
            Background = resid == 0 ? null : new ResourceDrawable(resid);
        }

        public void SetBackgroundDrawable(Drawable background) => Background = background;

        public void SetX(float x) => X = x;

        public void SetY(float y) => Y = y;

        public float GetX() => X;

        public float GetY() => Y;

        // Stand-in: the size the view was laid out with (nothing measures views here).
        // Raises LayoutChange with the new and old bounds.
        public void Layout(int l, int t, int r, int b)
        {
            // Only LayoutChange is raised here; unlike Android, OnSizeChanged is not called when
            // the size changes.
            int oldLeft = Left, oldTop = Top, oldRight = Right, oldBottom = Bottom;
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b, oldLeft, oldTop, oldRight, oldBottom));
        }

        public void SetOnClickListener(IOnClickListener listener)
        {
            _onClickListener = listener;
        }

        private IOnClickListener _onClickListener;

        // A tap: raises Click when the view is enabled. Returns whether anyone listened.
        public virtual bool PerformClick()
        {
            if (!OnMainThread)
            {
                return Android.App.Device.OnMainThread(Context, PerformClick);
            }

            // Android's PerformClick runs the listener on a disabled view too, but here a disabled
            // view does nothing and returns false.
            if (!Enabled)
            {
                return false;
            }

            var handled = false;
            // The listener and the Click handlers are kept apart here and both run, whereas in
            // Mono.Android both use the one listener slot, so each replaces the other.
            if (_onClickListener != null)
            {
                _onClickListener.OnClick(this);
                handled = true;
            }

            var click = Click;
            if (click != null)
            {
                click(this, EventArgs.Empty);
                handled = true;
            }

            return handled;
        }

        public virtual bool PerformLongClick()
        {
            if (!OnMainThread)
            {
                return Android.App.Device.OnMainThread(Context, PerformLongClick);
            }

            var handler = LongClick;
            if (handler == null || !Enabled)
            {
                return false;
            }

            var args = new LongClickEventArgs(true);
            handler(this, args);
            return args.Handled;
        }

        /// <summary>
        /// Focus is always taken here, while Android returns false for a view that is not focusable
        /// or not visible, and takes focus from the view that had it.
        /// </summary>
        public bool RequestFocus()
        {
            if (!IsFocused)
            {
                IsFocused = true;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            }

            return true;
        }

        public void ClearFocus()
        {
            if (IsFocused)
            {
                IsFocused = false;
                FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
            }
        }

        public View FindViewById(int id)
        {
            var view = FindViewTraversal(id);
            if (view == null)
            {
                Android.App.Device.RecordMissedView(id);
            }

            return view;
        }

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public View FindViewWithTag(Java.Lang.Object tag) => FindViewWithTagTraversal(tag);

        internal virtual View FindViewTraversal(int id) => id != NoId && id == Id ? this : null;

        internal virtual View FindViewWithTagTraversal(Java.Lang.Object tag) => tag != null && Equals(tag, Tag) ? this : null;

        public bool Post(Action action)
        {
            Android.App.Device.Post(Android.App.Device.LooperOf(Context), action);
            return true;
        }

        // Whether the calling thread is the main thread of the view's app (or no app runs).
        internal bool OnMainThread => Android.App.Device.LooperOf(Context)?.IsCurrent ?? true;

        /// <summary>
        /// This is empty, so nothing is redrawn, while Android schedules a call to OnDraw.
        /// </summary>
        public void Invalidate()
        {
        }

        /// <summary>
        /// This is empty, so no layout pass follows, unlike Android.
        /// </summary>
        public void RequestLayout()
        {
        }

        public void BringToFront()
        {
            if (Parent is ViewGroup parent)
            {
                parent.MoveToFront(this);
            }
        }

        // Animations finish at once: AnimationStart and AnimationEnd are raised before this returns.
        public void StartAnimation(Animation animation)
        {
            Animation = animation;
            animation?.RunToEnd();
        }

        public void ClearAnimation()
        {
            Animation = null;
        }

        /// <summary>
        /// This always returns false and never performs a click, whereas Android's default handles
        /// taps on clickable or long-clickable views and returns true for them.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public virtual bool DispatchTouchEvent(MotionEvent e) => OnTouchEvent(e);

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        public virtual IParcelable OnSaveInstanceState() => AbsSavedState.EmptyState;

        public virtual void OnRestoreInstanceState(IParcelable state)
        {
        }

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
                OldLeft = oldLeft;
                OldTop = oldTop;
                OldRight = oldRight;
                OldBottom = oldBottom;
            }

            public int Left { get; }

            public int Top { get; }

            public int Right { get; }

            public int Bottom { get; }

            public int OldLeft { get; }

            public int OldTop { get; }

            public int OldRight { get; }

            public int OldBottom { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public class BaseSavedState : AbsSavedState
        {
            public BaseSavedState(IParcelable superState) : base(superState)
            {
            }

            public BaseSavedState(Parcel source) : base(source)
            {
            }
        }
    }

    public abstract class AbsSavedState : Java.Lang.Object, IParcelable
    {
        internal static readonly AbsSavedState EmptyState = new Empty();

        protected AbsSavedState(IParcelable superState)
        {
            SuperState = superState;
        }

        protected AbsSavedState(Parcel source)
        {
        }

        private AbsSavedState()
        {
        }

        public IParcelable SuperState { get; }

        public virtual void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
        {
        }

        private sealed class Empty : AbsSavedState
        {
        }
    }
}
