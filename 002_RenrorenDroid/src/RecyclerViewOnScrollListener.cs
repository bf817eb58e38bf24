/*
 * Scroll listener that raises LoadMore when a RecyclerView with a linear layout manager has been
 * scrolled to the end of its adapter's items.
 */
using Android.Support.V7.Widget;
using Android.Views;
using System;

public class RecyclerViewOnScrollListener : RecyclerView.OnScrollListener
{
    public delegate void LoadMoreEventHandler(object sender, EventArgs e);
    public event LoadMoreEventHandler LoadMore;

    private LinearLayoutManager LayoutManager;

    public RecyclerViewOnScrollListener(LinearLayoutManager layoutManager)
    {
        LayoutManager = layoutManager;
    }

    public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
    {
        base.OnScrolled(recyclerView, dx, dy);

        var visibleItemCount = recyclerView.ChildCount;
        var totalItemCount = recyclerView.GetAdapter().ItemCount;
        var pastVisiblesItemsCount = LayoutManager.FindFirstVisibleItemPosition();

        // Example: 5 children on screen, first visible position 15, 20 items gives 5+15=20, which
        // fires LoadMore. Every later scroll callback that still meets this test fires it again.
        if ((visibleItemCount + pastVisiblesItemsCount) >= totalItemCount)
        {
            LoadMore?.Invoke(this, null);
        }
    }
}
