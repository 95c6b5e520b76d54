/*
 * Reads predefined barcode-scanner serial settings from an XML file. Load parses the whole file,
 * ignoring any DTD, then builds one object per /config/scanner element by reading the text of its
 * child elements. ToString returns the name, so lists show each entry by name.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace POSRedirectorConfiguration.Classes
{
	public class BarcodeScannerPreDefined
	{
		public string Name;
		public string Parity;
		public string DataBits;
		public string StopBits;
		public string BaudRate;
		public string RTSEnabled;

		/// <summary>
		/// Each named child must exist: a missing one makes SelectSingleNode return null, and
		/// reading Value then throws.
		/// </summary>
		public BarcodeScannerPreDefined(XPathNavigator xPathNav)
		{
			Name = xPathNav.SelectSingleNode("name").Value;
			Parity = xPathNav.SelectSingleNode("parity").Value;
			DataBits = xPathNav.SelectSingleNode("databits").Value;
			StopBits = xPathNav.SelectSingleNode("stopbits").Value;
			BaudRate = xPathNav.SelectSingleNode("baudrate").Value;
			RTSEnabled = xPathNav.SelectSingleNode("rtsenabled").Value;
		}
		public override string ToString()
		{
			return Name;
		}
		public static List<BarcodeScannerPreDefined> Load(string fileName)
		{
			List<BarcodeScannerPreDefined> result = new List<BarcodeScannerPreDefined>();
			XPathNodeIterator scannerIterator = null;
			XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
			XPathDocument xPathDoc;
			// XPathDocument loads the whole file into memory, so navigating after the reader is
			// disposed still works.
			using (XmlReader reader = XmlReader.Create(fileName, readerSettings))
			{
				xPathDoc = new XPathDocument(reader);
			}
			XPathNavigator xPathNav = xPathDoc.CreateNavigator();
			scannerIterator = xPathNav.Select("/config/scanner");

			// A file with no scanner elements yields an empty list.
			while (scannerIterator.MoveNext())
			{
				result.Add(new BarcodeScannerPreDefined(scannerIterator.Current));
			}
			return result;
		}
	}
}
