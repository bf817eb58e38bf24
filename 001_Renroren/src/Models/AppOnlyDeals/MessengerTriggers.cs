/*
 * Defines MvvmCross messenger messages that carry nothing but their sender, which each passes to
 * the MvxMessage base constructor. A publisher sends one to signal a refresh, and subscribers
 * choose their handler by the message type alone.
 */
using MvvmCross.Plugin.Messenger;

namespace Renroren.Models.AppOnlyDeals
{
    /// <summary>
    /// App Only Deals Messages
    /// </summary>
    public class RefreshAppOnlyDealsView : MvxMessage
    {
        /// <summary>
        /// Subscribers match on the class, not on any field, so every distinct refresh signal needs
        /// its own message type like the ones below.
        /// </summary>
        public RefreshAppOnlyDealsView(object sender)
            : base(sender)
        {
        }
    }
    public class RefreshAppOnlyDealsDetailView : MvxMessage
    {
        public RefreshAppOnlyDealsDetailView(object sender)
            : base(sender)
        {
        }
    }

    public class RefreshShoppingListDetailView : MvxMessage
    {
        public RefreshShoppingListDetailView(object sender)
            : base(sender)
        {
        }
    }

    public class RefreshMyClubCardView : MvxMessage
    {
        public RefreshMyClubCardView(object sender)
            : base(sender)
        {
        }
    }

    public class RefreshResetPasswordView : MvxMessage
    {
        public RefreshResetPasswordView(object sender)
            : base(sender)
        {
        }
    }

    /// <summary>
    /// This class and RefreshResetPasswordView differ only in type, which keeps their subscriptions
    /// separate.
    /// </summary>
    public class RefreshResetPasswordOTPView : MvxMessage
    {
        public RefreshResetPasswordOTPView(object sender)
            : base(sender)
        {
        }
    }

    public class RefreshSetNewPasswordView : MvxMessage
    {
        public RefreshSetNewPasswordView(object sender)
            : base(sender)
        {
        }
    }
}
