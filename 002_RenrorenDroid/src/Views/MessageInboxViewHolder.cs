/*
 * Caches a message row's four child views for the adapter to fill, and turns a tap on the row into
 * a call to the supplied listener with the row's position.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Renroren.Droid.Controls;
using System;

namespace Renroren.Droid.Views
{
    public class MessageInboxViewHolder : RecyclerView.ViewHolder
    {
        public View MessageCategoryColorView { get; set; }
        public RenrorenTextView MessageCategoryName { get; set; }
        public RenrorenTextView MessageView { get; set; }
        public RenrorenTextView MessageDateView { get; set; }

        public MessageInboxViewHolder(View itemview, Action<int> listener) : base(itemview)
        {
            MessageCategoryColorView = itemview.FindViewById<View>(Resource.Id.MessageCategoryColorView);
            MessageCategoryName = itemview.FindViewById<RenrorenTextView>(Resource.Id.MessageCategoryName);
            MessageView = itemview.FindViewById<RenrorenTextView>(Resource.Id.MessageView);
            MessageDateView = itemview.FindViewById<RenrorenTextView>(Resource.Id.MessageDateView);

            // Position is read at tap time, not at construction, so a recycled holder reports the
            // row it currently shows.
            itemview.Click += (sender, e) => listener(base.Position);
        }
    }
}
