// Stand-in for Mono.Android (Android.Widget adapters and adapter views): ArrayAdapter<T> makes each row by
// inflating its layout and putting the item's ToString() into the row's TextView; Spinner keeps its selection and
// raises ItemSelected when SetSelection changes it. PerformItemClick is a tap: it runs on the main thread (see View).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public interface IAdapter : IJavaObject
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        protected BaseAdapter()
        {
        }

        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal event EventHandler DataSetChanged;

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);

        /// <summary>
        /// Raises only this internal event. Android's BaseAdapter instead notifies the observers
        /// registered with RegisterDataSetObserver, which this stub does not have.
        /// </summary>
        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);
    }

    public class ArrayAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly int _resource;
        private int _dropDownResource;

        public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, new List<object>())
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList objects)
        {
            _context = context;
            _resource = textViewResourceId;
            _dropDownResource = textViewResourceId;
            Items = objects;
        }

        public Context Context => _context;

        internal IList Items { get; }

        public override int Count => Items.Count;

        public override Java.Lang.Object GetItem(int position)
        {
            var item = Items[position];
            return item as Java.Lang.Object ?? new Android.Runtime.JavaObject(item);
        }

        public override long GetItemId(int position) => position;

        public void SetDropDownViewResource(int resource) => _dropDownResource = resource;

        public override View GetView(int position, View convertView, ViewGroup parent) => MakeRow(position, convertView, parent, _resource);

        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => MakeRow(position, convertView, parent, _dropDownResource);

        private View MakeRow(int position, View convertView, ViewGroup parent, int resource)
        {
            var view = convertView ?? LayoutInflater.From(_context).Inflate(resource, parent, false);
            // A row that is not itself a TextView is searched here for the child with id text1.
            // Android's ArrayAdapter built without a field ID needs the row to be a TextView and
            // throws IllegalStateException otherwise.
            var text = view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1)
                ?? throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
            // A null item gives an empty row here, where Android would fail when it calls ToString
            // on it.
            text.Text = Items[position]?.ToString() ?? string.Empty;
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId, new List<T>())
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects as IList ?? new List<T>(objects))
        {
        }

        /// <summary>
        /// The array is copied into a growable list, so Add and Clear work. Android wraps the array
        /// in a fixed-size list, where they throw UnsupportedOperationException.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, new List<T>(objects))
        {
        }

        public new T GetItem(int position) => (T)Items[position];

        public int GetPosition(T item) => Items.IndexOf(item);

        public void Add(T item)
        {
            Items.Add(item);
            NotifyDataSetChanged();
        }

        public void AddAll(ICollection<T> collection)
        {
            foreach (var item in collection)
            {
                Items.Add(item);
            }

            NotifyDataSetChanged();
        }

        public void Clear()
        {
            Items.Clear();
            NotifyDataSetChanged();
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public event EventHandler<NothingSelectedEventArgs> NothingSelected;

        public int SelectedItemPosition { get; protected set; } = InvalidPosition;

        public abstract void SetSelection(int position);

        public bool PerformItemClick(View view, int position, long id)
        {
            if (!OnMainThread)
            {
                return Android.App.Device.OnMainThread(Context, () => PerformItemClick(view, position, id));
            }

            var handler = ItemClick;
            handler?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return handler != null;
        }

        protected void RaiseItemSelected(View view, int position, long id)
        {
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, id));
        }

        protected void RaiseNothingSelected()
        {
            NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class NothingSelectedEventArgs : EventArgs
        {
            public NothingSelectedEventArgs(AdapterView parent)
            {
                Parent = parent;
            }

            public AdapterView Parent { get; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : IAdapter
    {
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public abstract T Adapter { get; set; }

        public Java.Lang.Object SelectedItem => Adapter != null && SelectedItemPosition >= 0 && SelectedItemPosition < Adapter.Count
            ? Adapter.GetItem(SelectedItemPosition)
            : null;
    }

    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        private ISpinnerAdapter _adapter;

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override ISpinnerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                // The first row is selected without raising ItemSelected, while Android's Spinner
                // reports that initial selection to its listener after the next layout.
                SelectedItemPosition = value != null && value.Count > 0 ? 0 : InvalidPosition;
            }
        }

        // Selects the row; raises ItemSelected when the selection changes (as the user picking a row would).
        public override void SetSelection(int position)
        {
            if (_adapter == null || position < 0 || position >= _adapter.Count || position == SelectedItemPosition)
            {
                return;
            }

            SelectedItemPosition = position;
            // Raised at once here, while Android calls the listener later, after layout.
            RaiseItemSelected(_adapter.GetView(position, null, this), position, _adapter.GetItemId(position));
        }

        public void SetSelection(int position, bool animate) => SetSelection(position);
    }
}
