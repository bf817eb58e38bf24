/*
 * Messenger message carrying a pharmacy's id, name and address. The constructor sets all three,
 * and the private setters keep subscribers from changing them.
 */
using MvvmCross.Plugin.Messenger;
namespace Renroren.Models.Pharmacy
{
	public class PharmacySelectedMessage : MvxMessage
	{
		public PharmacySelectedMessage(object sender, string id, string name, string address) : base(sender)
		{
			Id = id;
			Name = name;
			Address = address;
		}

		public string Id { get; private set; }

		public string Name { get; private set; }

		public string Address { get; private set; }
	}
}
