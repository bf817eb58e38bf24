/*
 * Messenger message with no payload, so subscribers react only to its type and sender.
 */
using MvvmCross.Plugin.Messenger;
namespace Renroren.Models.Pharmacy
{
	public class ChangeButtonTextMessage : MvxMessage
	{
		public ChangeButtonTextMessage(object sender)
			: base(sender)
		{
		}
	}
}
