// Stand-in for the Android Support Design library (Android.Support.Design.Widget): TabLayout keeps its tabs and
// the selected one and tells its listeners (a tab's Select() is a tap on it); SetupWithViewPager makes one tab per
// pager page, titled by the adapter, and keeps tab and page selection in step. TextInputLayout keeps hint, error
// and typeface; TextInputEditText is the EditText inside it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Widget;

namespace Android.Support.Design.Widget
{
    using View = Android.Views.View;

    public class TabLayout : HorizontalScrollView
    {
        private readonly List<Tab> _tabs = new List<Tab>();
        private readonly List<IOnTabSelectedListener> _listeners = new List<IOnTabSelectedListener>();
        private Tab _selected;
        private ViewPager _viewPager;
        private PagerListener _pagerListener;

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int TabCount => _tabs.Count;

        public int SelectedTabPosition => _selected?.Position ?? -1;

        public Tab NewTab() => new Tab(this);

        public void AddTab(Tab tab) => AddTab(tab, _tabs.Count, _tabs.Count == 0);

        public void AddTab(Tab tab, bool setSelected) => AddTab(tab, _tabs.Count, setSelected);

        public void AddTab(Tab tab, int position, bool setSelected)
        {
            if (tab.Parent != this)
            {
                throw new ArgumentException("Tab belongs to a different TabLayout.");
            }

            _tabs.Insert(position, tab);
            Renumber();
            if (setSelected)
            {
                tab.Select();
            }
        }

        public Tab GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;

        public void RemoveAllTabs()
        {
            _tabs.Clear();
            _selected = null;
        }

        public void AddOnTabSelectedListener(IOnTabSelectedListener listener)
        {
            if (!_listeners.Contains(listener))
            {
                _listeners.Add(listener);
            }
        }

        public void RemoveOnTabSelectedListener(IOnTabSelectedListener listener) => _listeners.Remove(listener);

        public void ClearOnTabSelectedListeners() => _listeners.Clear();

        public void SetupWithViewPager(ViewPager viewPager)
        {
            if (_viewPager != null && _pagerListener != null)
            {
                _viewPager.RemoveOnPageChangeListener(_pagerListener);
                RemoveOnTabSelectedListener(_pagerListener);
            }

            _viewPager = viewPager;
            RemoveAllTabs();
            if (viewPager == null)
            {
                return;
            }

            _pagerListener = new PagerListener(this, viewPager);
            viewPager.AddOnPageChangeListener(_pagerListener);
            AddOnTabSelectedListener(_pagerListener);
            var adapter = viewPager.Adapter;
            // Tabs are built once from the adapter as it is now; the Design library also rebuilds
            // them when the pager's adapter or its data changes, which never happens here.
            for (var i = 0; adapter != null && i < adapter.Count; i++)
            {
                AddTab(NewTab().SetText(adapter.GetPageTitle(i)), false);
            }

            if (_tabs.Count > 0)
            {
                // A CurrentItem past the last page is clamped, so item 5 with 3 tabs selects tab
                // 2; the Design library selects no tab in that case.
                SelectTab(_tabs[Math.Min(viewPager.CurrentItem, _tabs.Count - 1)]);
            }
        }

        internal void SelectTab(Tab tab)
        {
            var listeners = _listeners.ToArray();
            if (tab == _selected)
            {
                foreach (var listener in listeners)
                {
                    listener.OnTabReselected(tab);
                }

                return;
            }

            var previous = _selected;
            _selected = tab;
            if (previous != null)
            {
                foreach (var listener in listeners)
                {
                    listener.OnTabUnselected(previous);
                }
            }

            foreach (var listener in listeners)
            {
                listener.OnTabSelected(tab);
            }
        }

        private void Renumber()
        {
            for (var i = 0; i < _tabs.Count; i++)
            {
                _tabs[i].Position = i;
            }
        }

        public interface IOnTabSelectedListener : IJavaObject
        {
            void OnTabReselected(Tab tab);

            void OnTabSelected(Tab tab);

            void OnTabUnselected(Tab tab);
        }

        public sealed class Tab : Java.Lang.Object
        {
            internal Tab(TabLayout parent)
            {
                Parent = parent;
            }

            public TabLayout Parent { get; }

            public int Position { get; internal set; } = -1;

            public string Text { get; private set; }

            public Drawable Icon { get; private set; }

            public View CustomView { get; private set; }

            public Java.Lang.Object Tag { get; set; }

            public bool IsSelected => Parent._selected == this;

            public Tab SetText(string text)
            {
                Text = text;
                return this;
            }

            public Tab SetText(int resId) => SetText(Parent.Context.GetString(resId));

            public Tab SetIcon(int resId)
            {
                Icon = ResourceDrawable.For(resId);
                return this;
            }

            public Tab SetIcon(Drawable icon)
            {
                Icon = icon;
                return this;
            }

            public Tab SetCustomView(View view)
            {
                CustomView = view;
                return this;
            }

            public Tab SetCustomView(int layoutResId) => SetCustomView(Android.Views.LayoutInflater.From(Parent.Context).Inflate(layoutResId, null));

            // A tap on the tab.
            public void Select() => Parent.SelectTab(this);
        }

        private sealed class PagerListener : Java.Lang.Object, ViewPager.IOnPageChangeListener, IOnTabSelectedListener
        {
            private readonly TabLayout _tabs;
            private readonly ViewPager _pager;

            public PagerListener(TabLayout tabs, ViewPager pager)
            {
                _tabs = tabs;
                _pager = pager;
            }

            public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
            {
            }

            public void OnPageScrollStateChanged(int state)
            {
            }

            public void OnPageSelected(int position)
            {
                var tab = _tabs.GetTabAt(position);
                if (tab != null && !tab.IsSelected)
                {
                    tab.Select();
                }
            }

            public void OnTabReselected(Tab tab)
            {
            }

            public void OnTabSelected(Tab tab) => _pager.CurrentItem = tab.Position;

            public void OnTabUnselected(Tab tab)
            {
            }
        }
    }

    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Hint { get; set; }

        /// <summary>
        /// Setting Error here leaves ErrorEnabled unchanged, while the Design library's
        /// TextInputLayout turns error display on when a non-empty error is set.
        /// </summary>
        public string Error { get; set; }

        public bool ErrorEnabled { get; set; }

        public bool HintEnabled { get; set; } = true;

        public Typeface Typeface { get; set; }

        // The EditText inside the layout.
        public EditText EditText => Find(this);

        /// <summary>
        /// Searches the whole subtree depth-first, so an EditText nested inside an inner group is
        /// found here; the Design library's layout only takes an EditText added as its direct
        /// child.
        /// </summary>
        private static EditText Find(Android.Views.ViewGroup group)
        {
            for (var i = 0; i < group.ChildCount; i++)
            {
                var child = group.GetChildAt(i);
                if (child is EditText edit)
                {
                    return edit;
                }

                if (child is Android.Views.ViewGroup inner && Find(inner) is EditText found)
                {
                    return found;
                }
            }

            return null;
        }
    }

    public class TextInputEditText : AppCompatEditText
    {
        public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TextInputEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected TextInputEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class CollapsingToolbarLayout : FrameLayout
    {
        public CollapsingToolbarLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool TitleEnabled { get; set; } = true;

        public string Title { get; set; }
    }
}
