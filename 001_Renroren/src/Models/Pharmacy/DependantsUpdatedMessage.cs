using MvvmCross.Plugin.Messenger;

namespace Renroren.Models.Pharmacy
{
	/// <summary>
	/// MvvmCross event indicating that a dependant was added or updated
	/// </summary>
	public class DependantsUpdatedMessage : MvxMessage
	{
		/// <summary>
		/// IsNew tells subscribers whether the dependant was added or only updated; all values are
		/// fixed once constructed.
		/// </summary>
		public DependantsUpdatedMessage(object sender, string name, string marconiId, bool isNew) : base(sender)
		{
			Name = name;
			MarconiId = marconiId;
			IsNew = isNew;
		}

		public string Name { get; private set; }

		public string MarconiId { get; private set; }

		public bool IsNew { get; private set; }
	}
}
