using System.Drawing;

namespace ColorPalettes
{
    /// <summary>
    /// Record holding a set of three colors
    /// </summary>
    internal sealed class ColorPalette
    {
        /// <summary>
        /// Three independent colours with no defaults beyond Color's own.
        /// </summary>
        public Color PrimaryColor { get; set; }

        public Color SecondaryColor { get; set; }

        public Color AccentColor { get; set; }
    }
}
