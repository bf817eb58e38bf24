/*
 * Two messages that each carry a Frame from the sender to subscribers; the value is set once in
 * the constructor, and the private setter stops receivers from replacing it.
 */
using MvvmCross.Plugin.Messenger;

namespace Renroren.Models.Dashboard
{
    public class ClubCardThumbnailFrameChangedMessage : MvxMessage
    {
        public ClubCardThumbnailFrameChangedMessage(object sender, Frame frame)
            : base (sender)
        {
            Frame = frame;
        }

        public Frame Frame { get; private set; }
    }

    public class SwipableCardFrameChangedMessage : MvxMessage
    {
        public SwipableCardFrameChangedMessage(object sender, Frame frame)
            : base(sender)
        {
            Frame = frame;
        }

        public Frame Frame { get; private set; }
    }
}
