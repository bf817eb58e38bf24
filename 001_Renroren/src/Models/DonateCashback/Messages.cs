/*
 * Three messenger messages for the donation screens with no data of their own; subscribers tell
 * them apart only by type, and each passes its sender to MvxMessage.
 */
using MvvmCross.Plugin.Messenger;

namespace Renroren.Models.DonateCashback
{
    public class RefreshDonateCashbackView : MvxMessage
    {
        public RefreshDonateCashbackView(object sender)
                 : base(sender)
        {

        }
    }

    public class RefreshCharityDetailsView : MvxMessage
    {
        public RefreshCharityDetailsView(object sender)
                 : base(sender)
        {

        }
    }

    public class RefreshCharityHistoryView : MvxMessage
    {
        public RefreshCharityHistoryView(object sender)
                 : base(sender)
        {

        }
    }
}
