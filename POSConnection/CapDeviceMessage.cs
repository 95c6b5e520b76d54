/*
 * Builds the XML announcement a device sends to the server for one capability: a message element
 * whose header carries the device id, the fixed type capdevice and device localdevice, and whose
 * data holds the single caps value.
 */
using System.Text;
using System.Xml;

namespace POSConnection
{
    public class CapDeviceMessage
    {

        /// <summary>
        /// Sends all capabilities to the server
        /// </summary>
        public string Caps;

        /// <summary>
        /// this device id
        /// </summary>
        public string Id;

        /// <summary>
        /// Convert to XML
        /// </summary>
        public string ToXML() {

            StringBuilder sb = new StringBuilder();

            using (System.Xml.XmlWriter writer = XmlWriter.Create(sb))
            {

                writer.WriteStartElement("message");
            
                writer.WriteStartElement("header");

                    // id
                    writer.WriteElementString("id", Id);

                    writer.WriteElementString("type", "capdevice");

                    writer.WriteElementString("device", "localdevice");

                writer.WriteEndElement();

                writer.WriteStartElement("data");
                               
                    writer.WriteElementString("caps", Caps);

                writer.WriteEndElement();
                
                writer.WriteEndElement();

            } // using

            // The using block has already disposed the writer, which flushes its output into the
            // builder; reading the builder inside the block could return incomplete XML.
            return sb.ToString();


        }
    }
}
