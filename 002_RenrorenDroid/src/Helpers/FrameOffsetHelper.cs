/*
 * Holds X and Y offsets that FrameOffsetConverter adds to a Frame.
 */
namespace Renroren.Droid.Helpers
{
    public class FrameOffsetHelper
    {
        public int XOffset { get; set; }

        public int YOffset { get; set; }
    }
}
