// Stand-in for the Android Support Library v7 RecyclerView (Android.Support.V7.Widget.RecyclerView,
// LinearLayoutManager): the recycler keeps its adapter, layout manager, decorations and scroll listeners. Nothing
// lays it out on its own: LayoutItems() (test hook) asks the adapter for ItemCount and creates and binds a view
// holder per item, whose item views become the recycler's children (on the main thread: from another thread it
// waits for it); adapter notifications lay it out again once it has been laid out. ScrollBy tells the scroll listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        public const long NoId = -1;

        private readonly List<ItemDecoration> _decorations = new List<ItemDecoration>();
        private readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();
        private readonly List<ViewHolder> _holders = new List<ViewHolder>();
        private Adapter _adapter;
        private LayoutManager _layoutManager;
        private bool _laidOut;

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public bool HasFixedSize { get; set; }

        public IReadOnlyList<ItemDecoration> ItemDecorations => _decorations;

        public Adapter GetAdapter() => _adapter;

        public virtual void SetAdapter(Adapter adapter)
        {
            if (_adapter == adapter)
            {
                return;
            }

            if (_adapter != null)
            {
                _adapter.Observers.Remove(this);
                _adapter.OnDetachedFromRecyclerView(this);
            }

            ClearItems();
            _adapter = adapter;
            if (adapter != null)
            {
                adapter.Observers.Add(this);
                adapter.OnAttachedToRecyclerView(this);
                if (_laidOut)
                {
                    LayoutItems();
                }
            }
        }

        public LayoutManager GetLayoutManager() => _layoutManager;

        /// <summary>
        /// A layout manager that another recycler already holds is not refused here, unlike the
        /// library, which throws; this recycler takes it over while the other keeps its reference.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout)
        {
            if (_layoutManager != null)
            {
                _layoutManager.RecyclerView = null;
            }

            _layoutManager = layout;
            if (layout != null)
            {
                layout.RecyclerView = this;
            }
        }

        public void AddItemDecoration(ItemDecoration decor) => _decorations.Add(decor);

        public void AddItemDecoration(ItemDecoration decor, int index)
        {
            if (index < 0)
            {
                _decorations.Add(decor);
            }
            else
            {
                _decorations.Insert(index, decor);
            }
        }

        public void RemoveItemDecoration(ItemDecoration decor) => _decorations.Remove(decor);

        public void AddOnScrollListener(OnScrollListener listener) => _scrollListeners.Add(listener);

        public void RemoveOnScrollListener(OnScrollListener listener) => _scrollListeners.Remove(listener);

        public void ClearOnScrollListeners() => _scrollListeners.Clear();

        // Test hook: lays the list out: one view holder per adapter item, created and bound, in order.
        public IReadOnlyList<ViewHolder> LayoutItems()
        {
            if (!OnMainThread)
            {
                return Android.App.Device.OnMainThread(Context, LayoutItems);
            }

            ClearItems();
            _laidOut = true;
            if (_adapter == null)
            {
                return _holders.ToArray();
            }

            // Every item gets a holder and a child view at once, with no recycling and no limit to
            // what fits on screen, unlike the library, which lays out only the visible items.
            var count = _adapter.ItemCount;
            for (var position = 0; position < count; position++)
            {
                var viewType = _adapter.GetItemViewType(position);
                var holder = _adapter.OnCreateViewHolder(this, viewType)
                    ?? throw new InvalidOperationException($"{_adapter.GetType().Name}.OnCreateViewHolder returned null");
                holder.ItemViewType = viewType;
                holder.SetPosition(position);
                holder.ItemId = _adapter.GetItemId(position);
                holder.Owner = this;
                _holders.Add(holder);
                if (holder.ItemView.Parent is ViewGroup oldParent)
                {
                    oldParent.RemoveView(holder.ItemView);
                }

                AddView(holder.ItemView);
                _adapter.OnBindViewHolder(holder, position, new List<Java.Lang.Object>());
            }

            return _holders.ToArray();
        }

        public ViewHolder FindViewHolderForAdapterPosition(int position) => _holders.FirstOrDefault(h => h.AdapterPosition == position);

        public ViewHolder FindViewHolderForLayoutPosition(int position) => _holders.FirstOrDefault(h => h.LayoutPosition == position);

        public ViewHolder GetChildViewHolder(View child) => _holders.FirstOrDefault(h => h.ItemView == child);

        public int GetChildAdapterPosition(View child) => GetChildViewHolder(child)?.AdapterPosition ?? NoPosition;

        public void ScrollBy(int x, int y)
        {
            // The listeners get x and y as given, even when there is nothing to scroll, unlike the
            // library, which reports only the distance actually scrolled; OnScrollStateChanged is
            // never called here.
            foreach (var listener in _scrollListeners.ToArray())
            {
                listener.OnScrolled(this, x, y);
            }
        }

        /// <summary>
        /// Does nothing in this stub, unlike the library, which scrolls so the item at the position
        /// comes into view.
        /// </summary>
        public void ScrollToPosition(int position)
        {
        }

        /// <summary>
        /// Also does nothing here: no scrolling and no listener calls.
        /// </summary>
        public void SmoothScrollToPosition(int position)
        {
        }

        internal void AdapterChanged()
        {
            if (_laidOut)
            {
                LayoutItems();
            }
        }

        private void ClearItems()
        {
            foreach (var holder in _holders)
            {
                _adapter?.OnViewRecycled(holder);
                RemoveView(holder.ItemView);
                holder.Owner = null;
            }

            _holders.Clear();
        }

        public abstract class Adapter : Java.Lang.Object
        {
            protected Adapter()
            {
            }

            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            internal List<RecyclerView> Observers { get; } = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            /// <summary>
            /// Setting this while a recycler observes the adapter is allowed here, unlike the
            /// library, which throws an IllegalStateException.
            /// </summary>
            public bool HasStableIds { get; set; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads) => OnBindViewHolder(holder, position);

            public virtual int GetItemViewType(int position) => 0;

            public virtual long GetItemId(int position) => NoId;

            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView)
            {
            }

            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView)
            {
            }

            public virtual void OnViewRecycled(Java.Lang.Object holder)
            {
            }

            public void NotifyDataSetChanged() => Changed();

            public void NotifyItemChanged(int position) => Changed();

            public void NotifyItemInserted(int position) => Changed();

            public void NotifyItemRemoved(int position) => Changed();

            public void NotifyItemMoved(int fromPosition, int toPosition) => Changed();

            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Changed();

            public void NotifyItemRangeInserted(int positionStart, int itemCount) => Changed();

            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Changed();

            /// <summary>
            /// Every notification, whatever positions it names, lays each observing recycler out
            /// again in full, but only a recycler that has already been laid out; the library
            /// updates only the named items and can animate them.
            /// </summary>
            private void Changed()
            {
                foreach (var recycler in Observers.ToArray())
                {
                    recycler.AdapterChanged();
                }
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView), "itemView may not be null");
            }

            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public View ItemView { get; }

            public int AdapterPosition { get; private set; } = NoPosition;

            public int LayoutPosition { get; private set; } = NoPosition;

            [Obsolete("use LayoutPosition or AdapterPosition")]
            public int Position => LayoutPosition;

            public int OldPosition => NoPosition;

            public int ItemViewType { get; internal set; }

            public long ItemId { get; internal set; } = NoId;

            internal RecyclerView Owner { get; set; }

            internal void SetPosition(int position)
            {
                AdapterPosition = position;
                LayoutPosition = position;
            }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            protected LayoutManager()
            {
            }

            protected LayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            internal RecyclerView RecyclerView { get; set; }

            public int ChildCount => RecyclerView?.ChildCount ?? 0;

            public int ItemCount => RecyclerView?.GetAdapter()?.ItemCount ?? 0;
        }

        public class State : Java.Lang.Object
        {
            internal State(int itemCount)
            {
                ItemCount = itemCount;
            }

            public int ItemCount { get; }
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            protected ItemDecoration()
            {
            }

            protected ItemDecoration(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public virtual void OnDraw(Canvas c, RecyclerView parent, State state)
            {
            }

            public virtual void OnDrawOver(Canvas c, RecyclerView parent, State state)
            {
            }

            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state)
            {
            }
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            protected OnScrollListener()
            {
            }

            protected OnScrollListener(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
            }

            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
            }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false)
        {
        }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        protected LinearLayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int Orientation { get; set; }

        public bool ReverseLayout { get; set; }

        // Every laid-out item counts as visible (there is no screen to scroll).
        public int FindFirstVisibleItemPosition() => ChildCount > 0 ? 0 : RecyclerView.NoPosition;

        public int FindLastVisibleItemPosition() => ChildCount > 0 ? ChildCount - 1 : RecyclerView.NoPosition;

        public int FindFirstCompletelyVisibleItemPosition() => FindFirstVisibleItemPosition();

        public int FindLastCompletelyVisibleItemPosition() => FindLastVisibleItemPosition();
    }
}
