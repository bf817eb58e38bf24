/*
 * Back-navigation choices with no explicit numbers, so their values run from 0 to 5 in declaration
 * order.
 */
namespace Renroren.PresentationHints
{
    public enum BackNavigation
    {
        Back,
        CloseProcess,
        RestartProcess,
        CloseAndGoBack,
        BackToManageScripts,
		BackToShopMenuTabBar
    }
}
