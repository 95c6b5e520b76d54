/*
 * Reads a text or image alignment from its alignment element, with left and top as defaults and
 * both values lowercased, and writes the same values back as XML.
 */
using System;
using System.Xml.XPath;
using GlobalBasics;

namespace Print
{
    /// <summary>
    /// Ausrichtung eines Textes oder Bildes in seinem Block
    /// </summary>
    public class Alignment
    {
        public string Horizontal { get; private set; }
        public string Vertical { get; private set; }

        public Alignment(XPathNavigator xPath)
        {
            // left, center, middle, right / top, center, middle, bottom
            Horizontal = XMLHelper.getAsString(xPath, "horizontal", "left").ToLower();
            // Values are not checked against the listed words; any text is kept, lowercased.
            Vertical = XMLHelper.getAsString(xPath, "vertical", "top").ToLower();
        }

        public string ToXML()
        {
            // Output carries the lowercased values, so it can differ in case from the input.
            string xml = "<alignment>" + Environment.NewLine;
            xml += "    <horizontal>" + Horizontal + "</horizontal>" + Environment.NewLine;
            xml += "    <vertical>" + Vertical + "</vertical>" + Environment.NewLine;
            xml += "</alignment>" + Environment.NewLine;
            return xml;
        }
    }
}
