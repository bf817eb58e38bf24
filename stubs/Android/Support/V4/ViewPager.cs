// Stand-in for the Android Support Library v4 (Android.Support.V4.View.ViewPager, PagerAdapter and the fragment
// pager adapter): the pager keeps its adapter and current page and, like Android, has the adapter instantiate
// the current page and OffscreenPageLimit pages on each side; changing CurrentItem tells the page-change
// listeners. Fragment pages are added to the pager through the adapter's FragmentManager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        private readonly List<ViewPager> _pagers = new List<ViewPager>();

        protected PagerAdapter()
        {
        }

        protected PagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract int Count { get; }

        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            throw new NotSupportedException("Required method InstantiateItem was not overridden");
        }

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            throw new NotSupportedException("Required method DestroyItem was not overridden");
        }

        public virtual void StartUpdate(ViewGroup container)
        {
        }

        public virtual void FinishUpdate(ViewGroup container)
        {
        }

        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
        }

        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;

        public virtual ICharSequence GetPageTitleFormatted(int position) => null;

        public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();

        public virtual void NotifyDataSetChanged()
        {
            foreach (var pager in _pagers.ToArray())
            {
                pager.DataSetChanged();
            }
        }

        internal void Attach(ViewPager pager) => _pagers.Add(pager);

        internal void Detach(ViewPager pager) => _pagers.Remove(pager);
    }

    public class ViewPager : ViewGroup
    {
        private readonly Dictionary<int, Java.Lang.Object> _items = new Dictionary<int, Java.Lang.Object>();
        private readonly List<IOnPageChangeListener> _listeners = new List<IOnPageChangeListener>();
        private PagerAdapter _adapter;
        private int _currentItem;

        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null)
                {
                    DestroyAll();
                    _adapter.Detach(this);
                }

                _adapter = value;
                _currentItem = 0;
                if (_adapter != null)
                {
                    _adapter.Attach(this);
                    Populate();
                }
            }
        }

        public int CurrentItem
        {
            get => _currentItem;
            set => SetCurrentItem(value, true);
        }

        /// <summary>
        /// No lower bound in this stub; Android raises any value under 1 to 1.
        /// </summary>
        public int OffscreenPageLimit { get; set; } = 1;

        // The objects the adapter instantiated, by page position.
        public IReadOnlyDictionary<int, Java.Lang.Object> Pages => _items;

        /// <summary>
        /// Ignores smoothScroll and never calls OnPageScrolled or OnPageScrollStateChanged in this
        /// stub; Android scrolls to the page and reports those as well as OnPageSelected.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (_adapter == null || _adapter.Count == 0)
            {
                return;
            }

            item = System.Math.Max(0, System.Math.Min(item, _adapter.Count - 1));
            if (item == _currentItem)
            {
                return;
            }

            _currentItem = item;
            Populate();
            foreach (var listener in _listeners.ToArray())
            {
                listener.OnPageSelected(item);
            }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => _listeners.Add(listener);

        public void RemoveOnPageChangeListener(IOnPageChangeListener listener) => _listeners.Remove(listener);

        public void ClearOnPageChangeListeners() => _listeners.Clear();

        /// <summary>
        /// Both touch handlers return false in this stub, so swipes never change the page;
        /// Android's ViewPager drags between pages.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev) => false;

        public override bool OnTouchEvent(MotionEvent e) => false;

        internal void DataSetChanged()
        {
            foreach (var pair in _items.ToList())
            {
                if (_adapter.GetItemPosition(pair.Value) == PagerAdapter.PositionNone)
                {
                    _adapter.DestroyItem(this, pair.Key, pair.Value);
                    _items.Remove(pair.Key);
                }
            }

            _currentItem = System.Math.Max(0, System.Math.Min(_currentItem, _adapter.Count - 1));
            Populate();
        }

        private void Populate()
        {
            var count = _adapter.Count;
            var first = System.Math.Max(0, _currentItem - OffscreenPageLimit);
            var last = System.Math.Min(count - 1, _currentItem + OffscreenPageLimit);
            _adapter.StartUpdate(this);
            foreach (var position in _items.Keys.ToList())
            {
                if (position < first || position > last)
                {
                    _adapter.DestroyItem(this, position, _items[position]);
                    _items.Remove(position);
                }
            }

            for (var position = first; position <= last; position++)
            {
                if (!_items.ContainsKey(position))
                {
                    _items[position] = _adapter.InstantiateItem(this, position);
                }
            }

            if (_items.TryGetValue(_currentItem, out var primary))
            {
                _adapter.SetPrimaryItem(this, _currentItem, primary);
            }

            _adapter.FinishUpdate(this);
        }

        private void DestroyAll()
        {
            _adapter.StartUpdate(this);
            foreach (var pair in _items.ToList())
            {
                _adapter.DestroyItem(this, pair.Key, pair.Value);
            }

            _items.Clear();
            _adapter.FinishUpdate(this);
        }

        public interface IOnPageChangeListener : IJavaObject
        {
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);

            void OnPageScrollStateChanged(int state);

            void OnPageSelected(int position);
        }

        public class SimpleOnPageChangeListener : Java.Lang.Object, IOnPageChangeListener
        {
            public SimpleOnPageChangeListener()
            {
            }

            protected SimpleOnPageChangeListener(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public virtual void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
            {
            }

            public virtual void OnPageScrollStateChanged(int state)
            {
            }

            public virtual void OnPageSelected(int position)
            {
            }
        }
    }
}

namespace Android.Support.V4.App
{
    using Android.Support.V4.View;
    using View = Android.Views.View;

    /// <summary>
    /// This stub does not override SetPrimaryItem, so no fragment gets the menu-visibility or
    /// user-visible-hint updates that Android's FragmentPagerAdapter applies to the current page.
    /// </summary>
    public abstract class FragmentPagerAdapter : PagerAdapter
    {
        private readonly FragmentManager _fragmentManager;
        private FragmentTransaction _transaction;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            _fragmentManager = fm;
        }

        protected FragmentPagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract Fragment GetItem(int position);

        public virtual long GetItemId(int position) => position;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            _transaction ??= _fragmentManager.BeginTransaction();
            var tag = $"android:switcher:{container.Id}:{GetItemId(position)}";
            var fragment = _fragmentManager.FindFragmentByTag(tag);
            if (fragment != null)
            {
                _transaction.Attach(fragment);
            }
            else
            {
                fragment = GetItem(position);
                _transaction.AddInto(container, fragment, tag);
            }

            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            _transaction ??= _fragmentManager.BeginTransaction();
            _transaction.Detach((Fragment)@object);
        }

        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;

        public override void FinishUpdate(ViewGroup container)
        {
            var transaction = _transaction;
            _transaction = null;
            transaction?.CommitNowAllowingStateLoss();
        }
    }
}
