// Stand-in for Mono.Android (Android.Views.ViewGroup): a view with children. FindViewById searches the tree
// depth-first (the group itself, then each child in order).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public interface IViewParent : IJavaObject
    {
    }

    public interface IViewManager : IJavaObject
    {
        void AddView(View view, ViewGroup.LayoutParams @params);

        void RemoveView(View view);
    }

    public class ViewGroup : View, IViewParent, IViewManager
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public int IndexOfChild(View child) => _children.IndexOf(child);

        public void AddView(View child) => AddView(child, -1, child?.LayoutParameters);

        public void AddView(View child, int index) => AddView(child, index, child?.LayoutParameters);

        public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);

        public void AddView(View child, int width, int height) => AddView(child, -1, new LayoutParams(width, height));

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child == null)
            {
                throw new ArgumentNullException(nameof(child));
            }

            if (child.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call RemoveView() on the child's parent first.");
            }

            // Unlike Android, a child with no layout params gets none here instead of default ones
            // from the group.
            if (@params != null)
            {
                child.LayoutParameters = @params;
            }

            // An index past the end appends the child here, while Android throws
            // IndexOutOfBoundsException for it.
            if (index < 0 || index > _children.Count)
            {
                _children.Add(child);
            }
            else
            {
                _children.Insert(index, child);
            }

            child.Parent = this;
        }

        public virtual void RemoveView(View view)
        {
            if (view != null && _children.Remove(view))
            {
                view.Parent = null;
            }
        }

        public void RemoveViewAt(int index) => RemoveView(GetChildAt(index));

        public virtual void RemoveAllViews()
        {
            foreach (var child in _children.ToArray())
            {
                RemoveView(child);
            }
        }

        internal void MoveToFront(View child)
        {
            if (_children.Remove(child))
            {
                _children.Add(child);
            }
        }

        internal override View FindViewTraversal(int id)
        {
            if (id != NoId && id == Id)
            {
                return this;
            }

            foreach (var child in _children.ToArray())
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        internal override View FindViewWithTagTraversal(Java.Lang.Object tag)
        {
            if (tag != null && Equals(tag, Tag))
            {
                return this;
            }

            foreach (var child in _children.ToArray())
            {
                var found = child.FindViewWithTagTraversal(tag);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source) : this(source.Width, source.Height)
            {
            }

            public LayoutParams(Context c, IAttributeSet attrs)
            {
                Width = ParseSize(attrs?.GetAttributeValue(LayoutInflater.AndroidNamespace, "layout_width"));
                Height = ParseSize(attrs?.GetAttributeValue(LayoutInflater.AndroidNamespace, "layout_height"));
            }

            public int Width { get; set; }

            public int Height { get; set; }

            internal static int ParseSize(string value)
            {
                switch (value)
                {
                    // A missing size gives WrapContent here, while Android throws when
                    // layout_width or layout_height is absent.
                    case null:
                    case "wrap_content":
                        return WrapContent;
                    case "match_parent":
                    case "fill_parent":
                        return MatchParent;
                    default:
                        return (int)TypedValue.ParseDimension(value);
                }
            }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            /// <summary>
            /// A MarginLayoutParams source loses its margins here, while Android has an overload
            /// taking one that copies them.
            /// </summary>
            public MarginLayoutParams(LayoutParams source) : base(source)
            {
            }

            /// <summary>
            /// Margin attributes are ignored here, while Android reads layout_margin and its
            /// per-side variants.
            /// </summary>
            public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
            }

            public int LeftMargin { get; set; }

            public int TopMargin { get; set; }

            public int RightMargin { get; set; }

            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }
}
