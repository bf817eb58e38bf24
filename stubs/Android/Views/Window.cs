// Stand-in for Mono.Android (Android.Views.Window, IWindowManager, Display, InputMethodManager): the activity's
// window holds the decor view whose content frame (Android.Resource.Id.Content) SetContentView fills. The display
// is a fixed 1080x1920 phone.
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            Context = context;
            var decor = new FrameLayout(context);
            ContentParent = new FrameLayout(context) { Id = Android.Resource.Id.Content };
            decor.AddView(ContentParent);
            DecorView = decor;
        }

        public Context Context { get; }

        public View DecorView { get; }

        internal ViewGroup ContentParent { get; }

        public SoftInput SoftInputMode { get; private set; }

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.SetTo(DisplayMetrics.Device());

        public void GetRealSize(Point outSize)
        {
            var metrics = DisplayMetrics.Device();
            outSize.X = metrics.WidthPixels;
            outSize.Y = metrics.HeightPixels;
        }

        /// <summary>
        /// This gives the same as GetRealSize here, while Android's GetSize can be smaller because
        /// it leaves out system decorations.
        /// </summary>
        public void GetSize(Point outSize) => GetRealSize(outSize);
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
        ActionBar = 8,
    }

    [System.Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        AdjustResize = 16,
        AdjustPan = 32,
    }

    [System.Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        Top = 48,
        Bottom = 80,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        CenterHorizontal = 1,
        Center = 17,
        FillHorizontal = 7,
        FillVertical = 112,
        Start = 8388611,
        End = 8388613,
    }

    public enum LayoutDirection
    {
        Ltr = 0,
        Rtl = 1,
    }

    public enum ScrollbarStyles
    {
        InsideOverlay = 0,
        InsideInset = 16777216,
        OutsideOverlay = 33554432,
        OutsideInset = 50331648,
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    // A touch at (x, y); tests create one and hand it to DispatchTouchEvent/OnTouchEvent.
    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        private MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            _x = x;
            _y = y;
        }

        public MotionEventActions Action { get; set; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            // downTime, eventTime and metaState are ignored, so unlike Android's MotionEvent they
            // cannot be read back.
            return new MotionEvent(action, x, y);
        }

        public float GetX() => _x;

        public float GetY() => _y;
    }
}
