/*
 * RecyclerView holder for one partner entry: it looks up the avatar and caption views and passes
 * item clicks to a callback as the holder's position.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using System;

namespace Renroren.Droid.Views
{
    public class PartnerPointsViewHolder : RecyclerView.ViewHolder
    {
        public ImageView Image { get; set; }
        public RenrorenTextView Caption { get; set; }
        public RenrorenTextView Title { get; set; }

        public PartnerPointsViewHolder(View itemview, Action<int> listener) : base(itemview)
        {
            Image = itemview.FindViewById<ImageView>(Resource.Id.imgPartnerAvatar);
            Caption = itemview.FindViewById<RenrorenTextView>(Resource.Id.txtPartnerCaption);
            // The position is read when the click happens rather than at construction, so a
            // recycled holder reports its current row.
            itemview.Click += (sender, e) => listener(base.Position);
        }
    }
}
