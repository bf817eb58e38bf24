/*
 * Defines eleven MvvmCross messenger messages for the bill payment screens. Each one carries only
 * its sender, which it passes straight to MvxMessage, so the class type itself is the signal. A
 * subscriber registers for one type and reacts whenever any publisher sends an instance of it.
 * Publisher and subscriber must use the same class, and each new signal needs its own class here.
 */
using MvvmCross.Plugin.Messenger;

namespace Renroren.Models.BillPayment
{
    /// <summary>
    /// The empty constructor body is enough because the base class keeps the sender.
    /// </summary>
    public class RefreshBillPaymentHomeView : MvxMessage
    {
        public RefreshBillPaymentHomeView(object sender)
                 : base(sender)
        {

        }
    }
    public class RefreshPaymentHistoryView : MvxMessage
    {
        public RefreshPaymentHistoryView(object sender)
                 : base(sender)
        {

        }
    }
    public class RefreshBuyPrepaidView : MvxMessage
    {
        public RefreshBuyPrepaidView(object sender)
                 : base(sender)
        {

        }
    }

    public class RefreshAddMeterView : MvxMessage
    {
        public RefreshAddMeterView(object sender)
                 : base(sender)
        {

        }
    }

    public class RefreshBillView : MvxMessage
    {
        public RefreshBillView(object sender)
                 : base(sender)
        {

        }
    }

    public class RefreshDstv : MvxMessage
    {
        public RefreshDstv(object sender)
                 : base(sender)
        {

        }
    }

    public class RefreshDstvDetailView : MvxMessage
    {
        public RefreshDstvDetailView(object sender)
                 : base(sender)
        {

        }
    }

    public class RefreshTrafficFine : MvxMessage
    {
        public RefreshTrafficFine(object sender)
                 : base(sender)
        {

        }
    }

    public class RefreshTrafficFineDetailView : MvxMessage
    {
        public RefreshTrafficFineDetailView(object sender)
                 : base(sender)
        {

        }
    }

    public class RefreshTransactionStatus : MvxMessage
    {
        public RefreshTransactionStatus(object sender)
                 : base(sender)
        {

        }
    }

    /// <summary>
    /// Same shape as the others, so subscribers tell it apart from RefreshBillView only by its
    /// type.
    /// </summary>
    public class RefreshBillDetails : MvxMessage
    {
        public RefreshBillDetails(object sender)
            : base(sender)
        {

        }
    }
}
