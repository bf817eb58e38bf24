namespace Renroren.Models
{
    /// <summary>
    /// Position and size of a view on screen, in pixels (used to place the tutorial overlay).
    /// </summary>
    public class Frame
    {
        /// <summary>
        /// Whole pixels only; a fractional position has to be rounded before it is stored here.
        /// </summary>
        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
