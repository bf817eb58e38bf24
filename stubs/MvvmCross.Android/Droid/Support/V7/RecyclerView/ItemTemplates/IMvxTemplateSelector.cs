// Stand-in for MvvmCross (MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates): picks an item layout per item:
// GetItemViewType(item) -> view type, GetItemLayoutId(view type) -> layout id.
namespace MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates
{
    public interface IMvxTemplateSelector
    {
        int ItemTemplateId { get; set; }

        int GetItemViewType(object forItemObject);

        int GetItemLayoutId(int fromViewType);
    }
}
