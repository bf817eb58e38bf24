namespace Renroren.Constants
{
    /// <summary>
    /// Keys of the navigation bundles (read as <c>Constants.MvxBundle.ClearStack</c>).
    /// </summary>
    public static class MvxBundle
    {
        /// <summary>
        /// Bundle key telling the presenter to clear the back stack before showing the page.
        /// </summary>
        public const string ClearStack = "__CLEAR_STACK__";
    }
}
