/*
 * Shows one inbox message at a time inside a scrolling layout, with next and previous controls
 * that step through the view model's message list by index. The layout stays hidden until the
 * bound IsDataLoaded flag changes; that change wires the navigation views and renders the message
 * at ViewModel.MessageId. LoadData fills the category, body, link and age labels, marks the
 * message read, and calls ClickableLinks. ClickableLinks stores the current message's link target
 * in fields shared with a single replaceable click handler, which picks a view model command when
 * tapped.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Binding.BindingContext;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using Android.Content.PM;
using Android.Graphics;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Support.V4.Content;
using Android.Webkit;
using Android.Telephony;

namespace Renroren.Droid.Views
{
	[Activity(
	   ResizeableActivity = true,
	   Theme = "@style/AppTheme.Forms",
	   ScreenOrientation = ScreenOrientation.Portrait,
   WindowSoftInputMode = SoftInput.StateHidden)]
	public class MessageInboxDetailView : MvxActivity<MessageInboxDetailViewModel>
	{
		/// <summary>
		/// Internal screen codes compared against the parsed InternalScreenLink value; each gets
		/// its own dedicated command instead of the generic link command.
		/// </summary>
		private const int ClubCardRewardLink = 2;
		private const int ShopOnlineLink = 9;

		private SimpleDividerItemDecoration _itemDecoration;
		private RenrorenTextView nextMessageView;
		private ImageView nextMessageImageView;
		/// <summary>
		/// Set per message by ClickableLinks and read later by the click handler, so the handler
		/// always acts on the message currently shown.
		/// </summary>
		private int linkIdentifier;
		private string webviewUrlString;
        private RenrorenTextView previousMessageView;
        private ImageView previousMessageImageView;
        private bool _isDataLoaded;
        /// <summary>
        /// Kept so the previous message's handler can be detached before a new one is attached;
        /// otherwise one tap would fire a handler for every message viewed.
        /// </summary>
        private EventHandler _linkClickHandler;

        protected BindableHud BindableHud { get; set; }

        public bool IsDataLoaded
        {
            get { return _isDataLoaded; }
            // Fires only on an actual change, including a change back to false, and each change
            // wires the views and renders the message at the current MessageId.
            set
            {
                if (_isDataLoaded != value)
                {
                    _isDataLoaded = value;
                    SetupView();
                    LoadData(this.ViewModel.MessageId);
                }
            }
        }

        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.MessageInboxDetailView);

            var _scrollView = FindViewById<ScrollView>(Resource.Id.scrollview);


            // Hidden until the IsDataLoaded binding triggers SetupView, so an empty layout is
            // never shown.
            _scrollView.Visibility = ViewStates.Invisible;
            BindableHud = new BindableHud(this);
            var bindingSet = this.CreateBindingSet<MessageInboxDetailView, MessageInboxDetailViewModel>();
			bindingSet.Bind(this.BindableHud)
						   .For(b => b.Visible)
						   .To(vm => vm.IsBusy);
            // One-way, so the view model's flag drives the property setter and the view never
            // writes it back.
            bindingSet.Bind(this).For(b => b.IsDataLoaded).To(vm => vm.IsDataLoaded).OneWay();
            bindingSet.Apply();
        }

        /// <summary>
        /// Re-enables all four navigation views after a step; an edge is only disabled again when
        /// its click handler finds the index already at the boundary.
        /// </summary>
        protected void EnableNextAndPreviousView()
        {
            previousMessageImageView.Enabled = true;
            previousMessageView.Enabled = true;
            nextMessageView.Enabled = true;
            nextMessageImageView.Enabled = true;
        }

		protected void SetupView()
		{
			var scrollView = FindViewById<ScrollView>(Resource.Id.scrollview);
			scrollView.Visibility = ViewStates.Visible;
            nextMessageView = FindViewById<RenrorenTextView>(Resource.Id.nextView);
            nextMessageImageView = FindViewById<ImageView>(Resource.Id.nextArrow);
            previousMessageView = FindViewById<RenrorenTextView>(Resource.Id.backview);
            previousMessageImageView = FindViewById<ImageView>(Resource.Id.backArrow);
            EnableNextAndPreviousView();
            // Only one edge is disabled here; with a single message (Count 1, id 0) the first
            // branch is taken, so next stays enabled until its click handler finds the end and
            // disables it.
            if (ViewModel.MessageId <= 0)
            {
                previousMessageView.Enabled = false;
                previousMessageImageView.Enabled = false;
            }
            else if (ViewModel.MessageId >= ViewModel.MessageList.Count - 1)
            {
                nextMessageView.Enabled = false;
                nextMessageImageView.Enabled = false;
            }
            

            // The text and arrow views have identical handlers, so tapping either one moves the
            // same index and disables both views at the edge.
            nextMessageView.Click += (e, o) =>
            {
                if (ViewModel.MessageId >= ViewModel.MessageList.Count - 1)
                {
                    nextMessageView.Enabled = false;
                    nextMessageImageView.Enabled = false;
                    return;
                }
                // MessageId is used directly as the list index; for example, id 3 in a list of 5
                // moves to 4, and the next tap then disables next because 4 >= 5 - 1.
                ViewModel.MessageId++;
                LoadData(ViewModel.MessageId);
                EnableNextAndPreviousView();
            };

            nextMessageImageView.Click += (e, o) =>
            {
                if (ViewModel.MessageId >= ViewModel.MessageList.Count - 1)
                {
                    nextMessageView.Enabled = false;
                    nextMessageImageView.Enabled = false;
                    return;
                }
                ViewModel.MessageId++;
                LoadData(ViewModel.MessageId);
                EnableNextAndPreviousView();
            };

            previousMessageView.Click += (e, o) =>
            {
                if (ViewModel.MessageId <= 0)
                {
                    previousMessageImageView.Enabled = false;
                    previousMessageView.Enabled = false;
                    return;
                }
                ViewModel.MessageId--;
                LoadData(ViewModel.MessageId);
                EnableNextAndPreviousView();
            };

            previousMessageImageView.Click += (e, o) =>
            {
                if (ViewModel.MessageId <= 0)
                {
                    previousMessageImageView.Enabled = false;
                    previousMessageView.Enabled = false;
                    return;
                }
                ViewModel.MessageId--;
                LoadData(ViewModel.MessageId);
                EnableNextAndPreviousView();
            };
        }

		/// <summary>
		/// The view lookups run on every call because this is invoked on each navigation step, not
		/// just once.
		/// </summary>
		protected void LoadData(int messageId)
		{
			var messageTitle = FindViewById<RenrorenUnderlinedTextView>(Resource.Id.message_title);
			var categoryTextView = FindViewById<RenrorenTextView>(Resource.Id.nameMESSAGETextView);

			var messageView = FindViewById<RenrorenTextView>(Resource.Id.messageTextView);
			var line = FindViewById<View>(Resource.Id.divideLine);

			categoryTextView.Text = ViewModel.MessageList[messageId].CategoryTitle;
			// Exact, case-sensitive matches on the category title choose the colour shared by the
			// divider and label; any other title falls through to a fallback colour, and its label
			// is replaced by "General".
			if (ViewModel.MessageList[messageId].CategoryTitle == "Pharmacy")
			{
				line.SetBackgroundColor(Android.Graphics.Color.ParseColor("#8DC63F"));
				categoryTextView.SetTextColor(Android.Graphics.Color.ParseColor("#8DC63F"));
			}
			else if (ViewModel.MessageList[messageId].CategoryTitle == "ClubCard")
			{
				line.SetBackgroundColor(Android.Graphics.Color.ParseColor("#005BAA"));
				categoryTextView.SetTextColor(Android.Graphics.Color.ParseColor("#005BAA"));
			}
			else if (ViewModel.MessageList[messageId].CategoryTitle == "Promotions")
			{
				line.SetBackgroundColor(Android.Graphics.Color.ParseColor("#FFE31839"));
				categoryTextView.SetTextColor(Android.Graphics.Color.ParseColor("#FFE31839"));
			}
			else
			{
				line.SetBackgroundColor(Android.Graphics.Color.ParseColor("#888888"));
				categoryTextView.Text = "General";
				categoryTextView.SetTextColor(Android.Graphics.Color.ParseColor("#888888"));
			}

			messageView.Text = ViewModel.MessageList[messageId].Body;
			ClickableLinks(messageId);
			// The read flag and local timestamp are set before MessageReadAtAndSaved runs, so the
			// view model sees the updated message.
			ViewModel.MessageList[messageId].MessageReadAt = true;
			ViewModel.MessageList[messageId].ReadAtDate = DateTime.Now.ToString();
			var _txtviewForLastMessage = FindViewById<RenrorenTextView>(Resource.Id.dateSent);

			// ReceivedDate must hold a value; CalculateTimeBetweenTwoDates reads .Value directly.
			_txtviewForLastMessage.Text = CalculateTimeBetweenTwoDates(ViewModel.MessageList[messageId].ReceivedDate);
			ViewModel.MessageReadAtAndSaved();
		}

        private void ClickableLinks(int messageId)
        {
            var messageLinkItem = new InboxMessageLinkItem();
            var clickablelinkView = FindViewById<RenrorenUnderlinedTextView>(Resource.Id.message_title);

            // Clears the previous message's link state first, so a message without links leaves
            // the link label invisible and blank.
            webviewUrlString = "";
            linkIdentifier = 0;
            clickablelinkView.Text = "";
            clickablelinkView.SetTextColor(Android.Graphics.Color.ParseColor("#FF005BAA"));
            clickablelinkView.Visibility = ViewStates.Invisible;

            if (!string.IsNullOrWhiteSpace(ViewModel.MessageList[messageId].InternalScreenLink))
            {
                Android.Graphics.Typeface typeFace = Android.Graphics.Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
                // int.Parse throws on non-numeric text, so InternalScreenLink must contain digits
                // when it is not blank.
                linkIdentifier = int.Parse(ViewModel.MessageList[messageId].InternalScreenLink);
                clickablelinkView.Text = "Click here";
                clickablelinkView.SetTypeface(typeFace, TypefaceStyle.Bold);
                clickablelinkView.Visibility = ViewStates.Visible;
            }

            // Checked after the internal link, so a message with both sets webviewUrlString as
            // well; the handler still prefers the codes 2 and 9 when they match.
            if (!string.IsNullOrWhiteSpace(ViewModel.MessageList[messageId].ExternalWeblink)
                        && Uri.IsWellFormedUriString(ViewModel.MessageList[messageId].ExternalWeblink, UriKind.RelativeOrAbsolute))
            {
                webviewUrlString = ViewModel.MessageList[messageId].ExternalWeblink;
                clickablelinkView.Text = "Click here";
                clickablelinkView.Visibility = ViewStates.Visible;
            }

            if (_linkClickHandler != null)
                clickablelinkView.Click -= _linkClickHandler;

            // The handler reads the linkIdentifier and webviewUrlString fields at tap time, and it
            // captures the messageLinkItem created in this call.
            _linkClickHandler = (e, o) =>
            {
                // Without a club card, every tap opens the fixed club card web page, whatever link
                // the message carries.
                if (ViewModel.HasClubCard)
                {
                    if (linkIdentifier == ClubCardRewardLink)
                    {
                        ViewModel.ClubCardRewardsCommand.Execute();
                        return;
                    }
                    else if (linkIdentifier == ShopOnlineLink)
                    {
                        ViewModel.ShopOnlineScreen.Execute();
                        return;
                    }
                    else
                    {
                        messageLinkItem.AppInternalLinkCode = linkIdentifier;
                        // When both links are present, the web link wins over a generic internal
                        // code; an internal code is sent only when no valid web link exists and
                        // the code is positive.
                        messageLinkItem.ExternalWebLink = CheckIfStringContainsUrl(webviewUrlString) ? webviewUrlString : "" ;

                        if (!string.IsNullOrEmpty(messageLinkItem.ExternalWebLink))
                        {
                            if (Uri.IsWellFormedUriString(messageLinkItem.ExternalWebLink, UriKind.RelativeOrAbsolute))
                            {
                                ViewModel.WebViewPageCommand.Execute(messageLinkItem.ExternalWebLink);
                                return;
                            }
                        }
                        else
                        {
                            if (linkIdentifier > 0)
                            {
                                ViewModel.ClickableLinkCommand.Execute(messageLinkItem);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    ViewModel.WebViewPageCommand.Execute("https://retailer.example/clubCardPage?utm_medium=app&utm_source=app");
                }
            };
            clickablelinkView.Click += _linkClickHandler;
        }

        /// <summary>
        /// Returns true only for non-blank text that Uri accepts as a relative or absolute URI
        /// string.
        /// </summary>
        private bool CheckIfStringContainsUrl(string messageTitle)
        {
            if (!string.IsNullOrWhiteSpace(messageTitle) && Uri.IsWellFormedUriString(messageTitle, UriKind.RelativeOrAbsolute))
                return true;
            else
                return false;
        }

        private string CalculateTimeBetweenTwoDates(DateTime? date)
		{
			double dateRemaining = 1;
			DateTime firstDate = date.Value;

			// Truncates to whole hours; for example, 90 minutes gives 1.5, which becomes 1 and
			// produces "1 hour ago", while exactly 24 hours still reads "24 hours ago".
			dateRemaining = (int)(DateTime.Now - firstDate).TotalHours;
			if (dateRemaining <= 24)
			{
				if (dateRemaining < 1)
				{
					// Under one hour, elapsed time is recomputed in whole minutes: 45 minutes
					// gives "45 minutes ago", 1 minute gives "1 minute ago", and under 60 seconds
					// gives 0 and "Just Now".
					dateRemaining = (int)(DateTime.Now - firstDate).TotalMinutes;

					if (dateRemaining < 2 && dateRemaining >= 1)
					{
						return $"{((int)dateRemaining).ToString()} minute ago";
					}
					else if (dateRemaining == 0)
					{
						return $"Just Now";
					}
					else
					{
						return $"{((int)dateRemaining).ToString()} minutes ago";
					}
				}
				else if (dateRemaining >= 1 && dateRemaining < 2)
				{
					return $"{((int)dateRemaining).ToString()} hour ago";
				}
				else if (dateRemaining >= 2 && dateRemaining <= 24)
				{
					return $"{((int)dateRemaining).ToString()} hours ago";
				}
			}

			Console.WriteLine(dateRemaining);

			Console.ReadLine();

			// Ages above 24 hours fall through to an absolute date, such as "05 March 2021".
			return firstDate.ToString("dd MMMM yyyy");
		}

        /// <summary>
        /// Only defers to the base teardown.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
        }
    }
}
