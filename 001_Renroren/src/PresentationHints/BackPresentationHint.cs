using MvvmCross.ViewModels;

namespace Renroren.PresentationHints
{
    /// <summary>
    /// Asks the presenter to go back in one of the ways listed in <see cref="PresentationHints.BackNavigation"/>
    /// (one page, out of a multi-page process, back to the script management page, ...).
    /// </summary>
    public class BackPresentationHint : MvxPresentationHint
    {
        /// <summary>
        /// The presenter reads BackNavigation to choose the kind of back step; the value is fixed
        /// once the hint is built.
        /// </summary>
        public BackPresentationHint(BackNavigation backNavigation)
        {
            BackNavigation = backNavigation;
        }

        public BackNavigation BackNavigation { get; }
    }
}
