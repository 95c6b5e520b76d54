/*
 * Holds a block's font as read from its font element, defaulting to Arial 10 pt, not bold, not
 * italic, not underlined, color #000000. The same values give a GDI+ Font, a Color and a PDFsharp
 * XFont. The static constructor installs a fallback font resolver before the first PFont is used,
 * unless one is already set.
 */
using System.Drawing;
using System.Xml.XPath;
using GlobalBasics;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace Print
{
    /// <summary>
    /// Schrift eines Blocks: Name, Größe (Punkt), Schnitt und Farbe
    /// </summary>
    public class PFont
    {
        public string Name { get; set; }
        public decimal Size { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public string Color { get; set; }

        /// <summary>
        /// Runs once per process before the first PFont use and leaves an existing resolver in
        /// place.
        /// </summary>
        static PFont()
        {
            // PDFsharp (Core) braucht einen Font-Resolver, einmal gesetzt
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
        }

        public PFont(XPathNavigator xPath)
        {
            Name = XMLHelper.getAsString(xPath, "name", "Arial");
            Size = XMLHelper.getAsDecimal(xPath, "size", 10).Value;
            Bold = XMLHelper.getAsBoolean(xPath, "bold", false).Value;
            Italic = XMLHelper.getAsBoolean(xPath, "italic", false).Value;
            Underline = XMLHelper.getAsBoolean(xPath, "underline", false).Value;
            Color = XMLHelper.getAsString(xPath, "color", "#000000");
        }

        public Font SystemFont
        {
            get
            {
                // Regular is 0 in FontStyle, so OR-ing keeps only the chosen flags: bold with
                // underline gives Bold | Underline.
                FontStyle style = (Bold ? FontStyle.Bold : FontStyle.Regular) | (Italic ? FontStyle.Italic : FontStyle.Regular) | (Underline ? FontStyle.Underline : FontStyle.Regular);
                // Each read creates a new Font object.
                return new Font(Name, (float)Size, style, GraphicsUnit.Point);
            }
        }

        public Color SystemColor
        {
            // An empty or unreadable color becomes black through PHelper.getColor.
            get { return PHelper.getColor(Color); }
        }

        public XFont SystemFontPDF
        {
            get
            {
                // Combined the same way as SystemFont, since XFontStyleEx.Regular is also 0.
                XFontStyleEx style = (Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular) | (Italic ? XFontStyleEx.Italic : XFontStyleEx.Regular) | (Underline ? XFontStyleEx.Underline : XFontStyleEx.Regular);
                return new XFont(Name, (double)Size, style);
            }
        }
    }
}
