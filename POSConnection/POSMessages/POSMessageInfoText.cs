/*
 * Holds a text to show to the user and renders it as an infotext message, used for progress and
 * error notices during payments and day-ends.
 */
using System.Xml.XPath;
using GlobalBasics;
using static GlobalBasics.DeviceTypeID;
using POSMessages;

namespace POSConnection.POSMessages
{
    public class POSMessageInfoText : POSMessage
    {
        private string text;
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public POSMessageInfoText()
        {
        }

        public POSMessageInfoText(string XML)
            : base(XML)
        {
            setPOSMessage(this);
        }

        private void setPOSMessage(POSMessage msg)
        {
            text = getAsString("/message/data/text", null);
        }

        /// <summary>
        /// The text goes into a CDATA section, so it is written verbatim. Each of the two flags is
        /// optional and is written as lowercase true or false only when not null. Example:
        /// XML("server", LocalTCP, false) writes isintermediate false and no showloadingscreen
        /// element.
        /// </summary>
        public string XML(string Sender, DeviceType DeviceType, bool? isIntermediate = true, bool? showLoadingScreen = null)
        {
            string s = "<message>" + System.Environment.NewLine;
            s += POSMessageHeader.XML(Sender, "infotext", DeviceType);
            s += "<data>" + System.Environment.NewLine;
            s += "   <text><![CDATA["+ text +"]]></text>";
            if (showLoadingScreen != null)
                s += "   <showloadingscreen><![CDATA[" + showLoadingScreen.ToString().ToLower() + "]]></showloadingscreen>";

            if (isIntermediate != null)
                s += "   <isintermediate><![CDATA[" + isIntermediate.ToString().ToLower() + "]]></isintermediate>";
            s += "</data>" + System.Environment.NewLine;
            s += "</message>";


            return s;
        }

        public enum InfoTextType
        {
            information,
            error,
            warning
        }
    }
}
