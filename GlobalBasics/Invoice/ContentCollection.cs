/*
 * List of content values that is written as a ContentCollection element with one string child per
 * item, and read back the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace GlobalBasics.Invoice
{
    public class ContentCollection : List<object>
    {
        public void Read(string xml)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);

            XPathNavigator xPathNavigator = xmlDocument.CreateNavigator();

            if (xPathNavigator.MoveToFirstChild())
            {
                // The union accepts both a ContentCollection child under the root element and a
                // root element that is itself ContentCollection.
                XPathNodeIterator iterator = xPathNavigator.Select("ContentCollection/string | self::ContentCollection/string");

                while (iterator.MoveNext())
                {
                    // Items always come back as strings, whatever type they had when written.
                    this.Add(iterator.Current.Value);
                }
            }
        }

        #region constructors

        public ContentCollection()
            : base()
        {

        }

        #endregion constructors

        public void ConvertToXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("ContentCollection");
            foreach (object currentContent in this)
            {
                // A null item is written as an empty string, so after a round trip it reads back
                // as "" instead of null.
                xmlWriter.WriteElementString("string",currentContent != null ? currentContent.ToString() : String.Empty);
            }
            xmlWriter.WriteEndElement();
        }
    }
}
