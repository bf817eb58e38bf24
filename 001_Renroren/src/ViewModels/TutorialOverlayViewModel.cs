/*
 * Backs the tutorial overlay drawn over the dashboard. The constructor subscribes to two messages
 * that carry the on-screen frames of the club card thumbnail and of the swipable card, and each
 * handler stores its frame. FramesReceived becomes true once both frames are known, which tells
 * the view it can draw the overlay. After that point, any later frame messages are ignored.
 * Creating the view model also marks the tutorial as seen, and DismissOverlayCommand closes it.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Models.Dashboard;
using MvvmCross.Logging;

namespace Renroren.ViewModels
{
    public class TutorialOverlayViewModel : BaseViewModel<object>
    {
        /// <summary>
        /// Kept in fields so both subscriptions stay active while the view model lives; the
        /// MvvmCross messenger drops a subscription once its token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken _clubCardThumbnailToken;
		private readonly MvxSubscriptionToken _swipableCardToken;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private Frame _clubCardThumbnailFrame;
		private Frame _swipableCardFrame;

        public TutorialOverlayViewModel(IMvxLogProvider logProvider, IMvxMessenger messenger, IUserSettings userSettings, IEventLogger eventLogger,
            IAuthenticationManager authenticationManager, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _messenger = messenger;
            _clubCardThumbnailToken = _messenger.Subscribe<ClubCardThumbnailFrameChangedMessage>(OnClubCardThumbnailFrameChanged);
			_swipableCardToken = _messenger.Subscribe<SwipableCardFrameChangedMessage>(SwipableCardFrameChanged);

            // Set in the constructor, so the tutorial counts as seen as soon as this view model is
            // created, before it is shown or dismissed.
            HasSeenTutorialOverlay = true;
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Tutorial";

        /// <summary>
        /// True only when both frames are non-null; the view redraws the overlay when this changes.
        /// </summary>
        public bool FramesReceived => ClubCardThumbnailFrame != null && SwipableCardFrame != null;

        public override void Prepare(object parameter)
        {
        }

		public Frame ClubCardThumbnailFrame
        {
            get { return _clubCardThumbnailFrame; }
            set
            {   
                // Until both frames exist, this frame can be overwritten any number of times.
                // Example: a thumbnail frame, then a card frame, makes FramesReceived true, and a
                // later thumbnail frame is dropped.
                if(!FramesReceived)
                {
                    SetProperty(ref _clubCardThumbnailFrame, value);
                    // We need to know when the frames will change to redraw for the screen overlay
                    RaisePropertyChanged(() => FramesReceived);
                };
                
            }
        }

		public Frame SwipableCardFrame
		{
			get { return _swipableCardFrame; }
            set
            {
                // The same guard as the thumbnail frame: once both frames are set, new values for
                // this one are ignored.
                if (!FramesReceived)
                {
                    SetProperty(ref _swipableCardFrame, value);
                    // We need to know when the frames will change to redraw for the screen overlay
                    RaisePropertyChanged(() => FramesReceived);
                };

            }
		}
        
        private IMvxCommand _dismissOverlayCommand;

        public IMvxCommand DismissOverlayCommand
        {
            get
            {
                // Created on the first read and then reused; the close task is not awaited.
                return _dismissOverlayCommand = _dismissOverlayCommand ?? new MvxCommand(() => _navigationService.Close(this));
            }
        }

		/// <summary>
		/// The handlers only forward the message frame to the setters, so the FramesReceived guard
		/// covers messenger updates too.
		/// </summary>
		private void SwipableCardFrameChanged(SwipableCardFrameChangedMessage message)
		{
            SwipableCardFrame = message.Frame;
		}

		private void OnClubCardThumbnailFrameChanged(ClubCardThumbnailFrameChangedMessage message)
        {
            ClubCardThumbnailFrame = message.Frame;
        }
    }
}
