using System.Drawing;

namespace Print
{
    public static class PHelper
    {
        /// <summary>
        /// Farbe aus "#RRGGBB" oder einem Farbnamen, sonst Schwarz
        /// </summary>
        public static Color getColor(string color)
        {
            if (string.IsNullOrEmpty(color)) return Color.Black;
            try
            {
                // Malformed values make FromHtml throw, and printing then continues in black.
                return ColorTranslator.FromHtml(color);
            }
            catch (System.Exception)
            {
                return Color.Black;
            }
        }
    }
}
