/*
 * Reads and builds the XML envelope of messages between the POS server and a device. The string
 * constructor parses the XML into a navigator that subclasses keep using, and reads id, type and
 * device from the header. Create parses once to learn the type, then parses again in the matching
 * subclass. Unknown types fall back to a plain POSMessage, and any parse error gives null.
 * POSMessageHeader builds the header fragment for outgoing messages.
 */
using System;
using System.IO;
using System.Xml.XPath;
using GlobalBasics;
using HelperBasics.Logger;

namespace POSMessages
{
    /// <summary>
    /// Basis aller Nachrichten zwischen POS-Server und Gerät: &lt;message&gt;&lt;header&gt;(id, type, device)&lt;/header&gt;&lt;data&gt;...&lt;/data&gt;&lt;/message&gt;
    /// </summary>
    public class POSMessage
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        protected XPathNavigator xPathNav;

        public string ID { get; set; }
        public string Type { get; set; }
        public string DeviceID { get; set; }

        public POSMessage()
        {
        }

        public POSMessage(string XML)
        {
            xPathNav = new XPathDocument(new StringReader(XML)).CreateNavigator();
            // Missing header elements leave these properties null.
            ID = getAsString("/message/header/id", null);
            Type = getAsString("/message/header/type", null);
            DeviceID = getAsString("/message/header/device", null);
        }

        public string getAsString(string path, string defaultValue)
        {
            return XMLHelper.getAsString(xPathNav, path, defaultValue);
        }

        public int? getAsInt(string path, int? defaultValue)
        {
            return XMLHelper.getAsInt(xPathNav, path, defaultValue);
        }

        /// <summary>
        /// Does nothing in the base class, so messages of unknown type do nothing when run.
        /// </summary>
        public virtual void Run()
        {
        }

        /// <summary>
        /// Die Nachricht als Objekt der Klasse ihres Typs, sonst als POSMessage; null, wenn sie kein XML ist
        /// </summary>
        public static POSMessage Create(string XML)
        {
            try
            {
                // A null or unknown type goes to the default branch.
                switch (new POSMessage(XML).Type)
                {
                    case "paymentcardstartrequest":
                        return new POSConnection.POSMessages.POSMessagePaymentCardStart(XML);
                    case "accountingcardstart":
                        return new POSConnection.POSMessages.POSMessageAccountingCardStart(XML);
                    case "input":
                        return new POSConnection.POSMessages.POSMessageInput(XML);
                    case "invoiceprint":
                        return new POSMessageInvoicePrint(XML);
                    default:
                        return new POSMessage(XML);
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by subclass constructors also end here. Callers such as
                // HIDTextInput.Ask treat the null as "not an input".
                OTLogger.Debug("Nachricht nicht lesbar: " + ex.Message);
                return null;
            }
        }
    }

    public static class POSMessageHeader
    {
        public static string XML(string sender, string type, DeviceTypeID.DeviceType deviceType)
        {
            // Sender and type are inserted as given; only the device name is lowercased.
            return "<header><id>" + sender + "</id><type>" + type + "</type><device>" + DeviceTypeID.DeviceTypeToString(deviceType).ToLower() + "</device></header>";
        }
    }
}
