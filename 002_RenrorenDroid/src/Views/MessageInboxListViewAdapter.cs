/*
 * Drives the inbox list: each row shows one message from the view model's MessageList with a
 * category label and colour strip, the body in bold while unread, and a relative age string. Rows
 * are MessageInboxViewHolder instances, and a tap on a row passes its position back into OnClick.
 * The popup view and category label belong to the hosting activity and are only read or toggled
 * here. When MessageList is null, a single placeholder row is bound instead of messages.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using System;

using AlertDialog = Android.App.AlertDialog;

namespace Renroren.Droid.Views
{
    public class MessageInboxListViewAdapter : RecyclerView.Adapter
    {
        readonly Context _context;
        readonly MessageInboxViewModel _viewModel;
        /// <summary>
        /// Filter popup owned by the activity; a row tap while it is visible only closes it.
        /// </summary>
        readonly View _popupView;
        readonly RenrorenTextView _categoryTextView;

        public MessageInboxListViewAdapter(Context context, MessageInboxViewModel messageInboxViewModel, RenrorenTextView categoryTextView, View popupView)
        {
            _context = context;
            _viewModel = messageInboxViewModel;
            _popupView = popupView;
            _categoryTextView = categoryTextView;
        }

        /// <summary>
        /// A null list yields one row so the placeholder text can be shown; an empty but non-null
        /// list yields zero rows and nothing is drawn.
        /// </summary>
        public override int ItemCount => _viewModel.MessageList != null ? _viewModel.MessageList.Count : 1;

        public async override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = holder as MessageInboxViewHolder;

            if (_viewModel.MessageList != null)
            {
                item.MessageCategoryName.Text = _viewModel.MessageList[position].CategoryTitle;

                // Category colours match the ones MessageInboxView gives its filter label; any
                // other title, including null, is relabelled General and drawn grey.
                if (_viewModel.MessageList[position].CategoryTitle == "Pharmacy")
                {
                    item.MessageCategoryColorView.SetBackgroundColor(Color.ParseColor("#8DC63F"));
                    item.MessageCategoryName.SetTextColor(Color.ParseColor("#8DC63F"));
                }
                else if (_viewModel.MessageList[position].CategoryTitle == "ClubCard")
                {
                    item.MessageCategoryColorView.SetBackgroundColor(Color.ParseColor("#005BAA"));
                    item.MessageCategoryName.SetTextColor(Color.ParseColor("#005BAA"));
                }
                else if (_viewModel.MessageList[position].CategoryTitle == "Promotions")
                {
                    item.MessageCategoryColorView.SetBackgroundColor(Color.ParseColor("#FFE31839"));
                    item.MessageCategoryName.SetTextColor(Color.ParseColor("#FFE31839"));
                }
                else
                {
                    item.MessageCategoryColorView.SetBackgroundColor(Color.ParseColor("#888888"));
                    item.MessageCategoryName.Text = "General";
                    item.MessageCategoryName.SetTextColor(Color.ParseColor("#888888"));
                }

                item.MessageView.Text = _viewModel.MessageList[position].Body;

                Typeface messageTypeFace = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

                // A null ReadAtDate marks the message unread, which is rendered bold.
                if (_viewModel.MessageList[position].ReadAtDate != null)
                    item.MessageView.SetTypeface(messageTypeFace, TypefaceStyle.Normal);
                else
                    item.MessageView.SetTypeface(messageTypeFace, TypefaceStyle.Bold);

                // ReceivedDate must have a value, because CalculateTimeBetweenTwoDates reads
                // .Value, which throws InvalidOperationException on null.
                item.MessageDateView.Text = CalculateTimeBetweenTwoDates(_viewModel.MessageList[position].ReceivedDate);
            }
            else
            {
                // Placeholder row: white strip, empty category and date, and normal weight, since
                // there is no message to mark as read or unread.
                Typeface messageTypeFace = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

                item.MessageCategoryColorView.SetBackgroundColor(Color.ParseColor("#FFFFFF"));
                item.MessageCategoryName.Text = "";

                item.MessageView.SetTypeface(messageTypeFace, TypefaceStyle.Normal);
                item.MessageCategoryName.SetTextColor(Color.ParseColor("#888888"));
                item.MessageView.Text = "There are currently no new messages in your inbox";
                item.MessageDateView.Text = "";
            }
            
        }

        /// <summary>
        /// Turns elapsed time into text by truncating to whole hours, and to whole minutes under an
        /// hour. Example: 90 minutes gives TotalHours 1.5, cast to 1, so "1 hour ago"; 30 minutes
        /// gives 0 hours, then 30 minutes, so "30 minutes ago"; under a minute gives "Just Now"; 24
        /// hours 59 minutes truncates to 24 and still gives "24 hours ago".
        /// </summary>
        private string CalculateTimeBetweenTwoDates(DateTime? date)
        {
            int totalTimeDifference = 1;

            DateTime messageTime = date.Value;

            // convert time difference into hours
            totalTimeDifference = (int)(DateTime.Now - messageTime).TotalHours;

            if (totalTimeDifference <= 24) //messages less than 24 hours old
            {
                if (totalTimeDifference < 1) //messages less than 1 hour old
                {
                    totalTimeDifference = (int)(DateTime.Now - messageTime).TotalMinutes;

                    if (totalTimeDifference < 2 && totalTimeDifference >= 1)
                        return totalTimeDifference.ToString() + " minute ago";
                    else if (totalTimeDifference == 0)
                        return "Just Now";
                    else
                        return totalTimeDifference.ToString() + " minutes ago";
                }
                else if (totalTimeDifference >= 1 && totalTimeDifference < 2)
                    return totalTimeDifference.ToString() + " hour ago";
                else if (totalTimeDifference >= 2 && totalTimeDifference <= 24)
                    return totalTimeDifference.ToString() + " hours ago";
            }

            Console.WriteLine(totalTimeDifference);
            Console.ReadLine();

            // Anything 25 hours or older falls through to an absolute date: two-digit day, full
            // month name in the current culture, four-digit year.
            return messageTime.ToString("dd MMMM yyyy");
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {

            // Rows are inflated without attaching to the parent, and each holder gets OnClick as
            // its tap listener.
            return new MessageInboxViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_message, parent, false), OnClick);
        }

        /// <summary>
        /// obj is the tapped row's position. The category label text is copied into the view model
        /// before the detail command runs, so the command receives the active filter. Taps on the
        /// placeholder row do nothing because MessageList is null then.
        /// </summary>
        void OnClick(int obj)
        {
            if (_popupView.Visibility == ViewStates.Visible)
            {
                _popupView.Visibility = ViewStates.Invisible;
            }
            else
            {
                if (_viewModel.MessageList != null && _viewModel.MessageList.Count > 0)
                {
                    _viewModel.CategoryName = _categoryTextView.Text;

                    _viewModel.MessageInboxDetailViewCommand.Execute(obj);
                }
            }
        }
    }
}
