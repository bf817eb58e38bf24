// Stand-in for MvvmCross (MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerAdapter): adapter over ItemsSource.
// It follows INotifyCollectionChanged sources (NotifyDataSetChanged). A view holder's item view is inflated from
// the selector's layout for the item's view type, else ItemTemplateId, else (no template) an empty FrameLayout, and
// its local:MvxBind bound in the holder's binding context, whose DataContext is the item; a Click on the item view executes ItemClick(item) when it can execute.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Binding.Views;
using ViewHolder = Android.Support.V7.Widget.RecyclerView.ViewHolder;

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    public class MvxRecyclerAdapter : global::Android.Support.V7.Widget.RecyclerView.Adapter
    {
        private IEnumerable _itemsSource;
        private INotifyCollectionChanged _observed;
        private IMvxTemplateSelector _itemTemplateSelector;

        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (ReferenceEquals(_itemsSource, value))
                {
                    return;
                }
                if (_observed != null)
                {
                    _observed.CollectionChanged -= OnCollectionChanged;
                    _observed = null;
                }
                _itemsSource = value;
                if (value is INotifyCollectionChanged observable)
                {
                    _observed = observable;
                    observable.CollectionChanged += OnCollectionChanged;
                }
                NotifyDataSetChanged();
            }
        }

        public ICommand ItemClick { get; set; }

        public int ItemTemplateId { get; set; }

        public IMvxTemplateSelector ItemTemplateSelector
        {
            get => _itemTemplateSelector;
            set
            {
                _itemTemplateSelector = value;
                NotifyDataSetChanged();
            }
        }

        public override int ItemCount => _itemsSource?.Cast<object>().Count() ?? 0;

        public object GetItem(int position) => _itemsSource?.Cast<object>().ElementAtOrDefault(position);

        public override int GetItemViewType(int position)
            => _itemTemplateSelector?.GetItemViewType(GetItem(position)) ?? 0;

        public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var layoutId = _itemTemplateSelector != null ? _itemTemplateSelector.GetItemLayoutId(viewType) : ItemTemplateId;
            var bindingContext = new MvxBindingContext();
            var itemView = layoutId != 0
                ? MvxLayoutInflaterHelper.BindingInflate(LayoutInflater.From(parent.Context), bindingContext, layoutId, parent, false)
                : new FrameLayout(parent.Context);
            var holder = new MvxRecyclerViewHolder(itemView, bindingContext);
            // Only Click is wired. This stub has no ItemLongClick command, which MvvmCross's
            // adapter offers for long presses.
            itemView.Click += (sender, e) => OnItemClick(holder);
            return holder;
        }

        public override void OnBindViewHolder(ViewHolder holder, int position)
        {
            ((MvxRecyclerViewHolder)holder).DataContext = GetItem(position);
        }

        private void OnItemClick(MvxRecyclerViewHolder holder)
        {
            var command = ItemClick;
            var item = holder.DataContext;
            if (command != null && command.CanExecute(item))
            {
                command.Execute(item);
            }
        }

        /// <summary>
        /// Every change rebinds the whole list here. MvvmCross's adapter maps adds, removes, moves
        /// and replaces to the matching item-range notifications instead.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => NotifyDataSetChanged();
    }
}
