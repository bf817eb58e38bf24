/*
 * MvvmCross messenger message carrying nothing beyond its sender.
 */
using MvvmCross.Plugin.Messenger;

namespace Renroren.Models.StoreLocator
{
    public class PageRequestedMessage : MvxMessage
    {
        public PageRequestedMessage(object sender) : base(sender)
        {
        }
    }
}
