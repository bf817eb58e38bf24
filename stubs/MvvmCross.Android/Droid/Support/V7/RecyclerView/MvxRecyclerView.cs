// Stand-in for MvvmCross (MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView): a RecyclerView over an
// ItemsSource, with an MvxRecyclerAdapter of its own. Item layouts come from ItemTemplateSelector, else
// ItemTemplateId (also read from the layout attribute MvxItemTemplate="@layout/x"); tapping an item view executes
// ItemClick with the item. Like the device's RecyclerView, nothing is laid out until LayoutItems() (test hook).
using System.Collections;
using System.Windows.Input;
using Android.Content;
using Android.Util;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Binding.Views;

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    public class MvxRecyclerView : global::Android.Support.V7.Widget.RecyclerView
    {
        public MvxRecyclerView(Context context, IAttributeSet attrs)
            : this(context, attrs, 0)
        {
        }

        public MvxRecyclerView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Adapter = new MvxRecyclerAdapter
            {
                ItemTemplateId = attrs?.GetAttributeResourceValue(MvxLayoutInflaterHelper.ResAutoNamespace, "MvxItemTemplate", 0) ?? 0
            };
            SetAdapter(Adapter);
        }

        public MvxRecyclerAdapter Adapter { get; }

        public IEnumerable ItemsSource
        {
            get => Adapter.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public ICommand ItemClick
        {
            get => Adapter.ItemClick;
            set => Adapter.ItemClick = value;
        }

        public int ItemTemplateId
        {
            get => Adapter.ItemTemplateId;
            set => Adapter.ItemTemplateId = value;
        }

        public IMvxTemplateSelector ItemTemplateSelector
        {
            get => Adapter.ItemTemplateSelector;
            set => Adapter.ItemTemplateSelector = value;
        }
    }
}
