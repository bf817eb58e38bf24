using MvvmCross.Plugin.Messenger;

namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// Published when an active script is selected or deselected in the list.
    /// </summary>
    public class ScriptSelectionMessage : MvxMessage
    {
        /// <summary>
        /// Only the selection state travels in the message; the script itself is not included.
        /// </summary>
        public ScriptSelectionMessage(object sender, bool isSelected)
            : base(sender)
        {
            IsSelected = isSelected;
        }

        /// <summary>
        /// Set once in the constructor and read-only afterwards.
        /// </summary>
        public bool IsSelected { get; private set; }
    }
}
