/*
 * Converts density-independent pixels to physical pixels for the device's screen density.
 */
namespace Renroren.Droid.Helpers
{
    using Android.Content.Res;

    public static class UiHelper
    {
        public static int ConvertDpToPixels(int dp, Resources resources)
        {
            // Adding 0.5 before truncating rounds to the nearest pixel for positive values.
            return (int)(ConvertDpToPixelsFloat(dp, resources) + 0.5f);
        }

        public static float ConvertDpToPixelsFloat(int dp, Resources resources)
        {
            // 160 dpi is the baseline density, so at 480 dpi the ratio is 3 and 10 dp becomes 30
            // px.
            var densityRatio = (int)resources.DisplayMetrics.DensityDpi / 160f;
            return dp * densityRatio;
        }
    }
}
