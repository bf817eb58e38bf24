// Stand-in for MvvmCross (MvvmCross.Plugin.Messenger): base of messenger messages.
namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; }
    }
}
