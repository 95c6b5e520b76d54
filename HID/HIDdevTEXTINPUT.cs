/*
 * Asks a remote device for a line of text input and serves such requests on the device side, using
 * XML messages both ways. The client builds a TEXTINPUT element with text, optional image,
 * timeout, regex, label and timeout type, wraps it in HID/REQ, sends it through its hidClient and
 * maps the RESULT reply to a REQUESTRESULT. The abstract server reads the same attributes back,
 * hands any image to SetImage, then calls the subclass's GetText and turns its integer code into a
 * TEXTINPUT_RESULT element. Before GetText runs, the server stores the decoded regex in a field so
 * ValidateInput can check text against it.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Xml.XPath;
using System.IO;



namespace HID
{

    public class HIDdevTEXTINPUT
    {
        public class Client : HIDclient.DeviceStub
        {
            public Client(string _ID)
                : base("TEXTINPUT", _ID)
            {
            }


            //========================================================================
            public string GetText_ConstructRequestXml(string text, System.Drawing.Bitmap image, int timeout_ms, string regex, string label, TIMEOUTTYPE timeouttype)
            {
                string sTIMEOUTTYPE_TEXT;
                string regex_encoded = "";
                // Whitespace around the regex is dropped, so a whitespace-only pattern goes out as
                // an empty regex attribute.
                regex = regex.Trim();
                if (regex != "") { regex_encoded = HIDsys.EncodeText(regex); }
                // encode input label
                string label_encoded = "";
                if (label != "") { label_encoded = HIDsys.EncodeText(label); }
                // Convert to text and assemble timeout type
                sTIMEOUTTYPE_TEXT = "";
                // An enum value outside these three cases leaves the attribute empty, and the
                // server's default case then reads it as NOTIMEOUT.
                switch (timeouttype)
                {
                    case TIMEOUTTYPE.HARD: sTIMEOUTTYPE_TEXT = "HARD"; break;
                    case TIMEOUTTYPE.SOFT: sTIMEOUTTYPE_TEXT = "SOFT"; break;
                    case TIMEOUTTYPE.NOTIMEOUT: sTIMEOUTTYPE_TEXT = "NOTIMEOUT"; break;
                }

                string text_encoded = HIDsys.EncodeText(text);
                string requestXml = "";
                requestXml += "<TEXTINPUT";
                requestXml += " ID='" + this.ID + "'";
                requestXml += " timeout='" + timeout_ms + "' regex='" + regex_encoded + "' label='" + label_encoded + "' timeouttype='" + sTIMEOUTTYPE_TEXT + "'";
                requestXml += " >";
                requestXml += text_encoded;
                requestXml += "<TEXT>" + text_encoded + "</TEXT>";
                if (image != null)
                {
                    // The bitmap is re-encoded as BMP whatever its source format, base64-encoded,
                    // and placed in a CDATA section so the server can read it back with
                    // Convert.FromBase64String.
                    requestXml += "<IMAGE><![CDATA[";
                    using (MemoryStream ms = new MemoryStream())
                    {
                        image.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);

                        string base64String = Convert.ToBase64String(ms.ToArray());
                        requestXml += base64String;
                    }
                    requestXml += "]]>";
                    requestXml += "</IMAGE>";
                }

                requestXml += "</TEXTINPUT>";

                return requestXml;
            }

            /// <summary>
            /// Overload without an image; it forwards null so no IMAGE element is written.
            /// </summary>
            public HIDclient.DeviceStub.REQUESTRESULT GetText(ref string text, int timeout_ms, string regex, string label, TIMEOUTTYPE timeouttype)
            {
                return GetText(ref text, null, timeout_ms, regex, label, timeouttype);
            }
            //========================================================================
            public HIDclient.DeviceStub.REQUESTRESULT GetText(ref string text, System.Drawing.Bitmap image, int timeout_ms, string regex, string label, TIMEOUTTYPE timeouttype)
            {
                // check connection
                if (this.hidClient == null) { return HIDclient.DeviceStub.REQUESTRESULT.ERROR_WRONGIMPLEMENTATION; }

                // create request
                string requestXml = GetText_ConstructRequestXml(text, image, timeout_ms, regex, label, timeouttype);

                // The element is wrapped in HID/REQ before sending; the reply is expected under
                // HID/RESULT.
                requestXml = "<HID><REQ>" + requestXml + "</REQ></HID>";


                // send request; receive response
                string responseXml = "";
                // The same timeout_ms given to the device is also passed to the transport.
                int ret = this.hidClient.SendReceive(requestXml, ref responseXml, timeout_ms);
                if (ret != 0)
                {
                    // Only the communication-failure path clears the caller's text; the error
                    // paths below leave it as passed in.
                    text = "";
                    return HIDclient.DeviceStub.REQUESTRESULT.ERROR_COMM;
                }

                // extract result
                try
                {
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(responseXml);

                    XmlNode xmlResult = xmldoc.SelectSingleNode("//HID/RESULT");
                    // A missing RESULT node or brief attribute throws a null reference, which the
                    // catch turns into ERROR_CORRUPTRESULT.
                    XmlAttribute xmlBrief = xmlResult.Attributes.GetNamedItem("brief") as XmlAttribute;
                    if (xmlBrief.Value == "ERROR")
                    {
                        XmlAttribute xmlBriefError = xmlResult.Attributes.GetNamedItem("state") as XmlAttribute;
                        string state = xmlBriefError.Value;
                        switch (state)
                        {
                            case "DEVICESELECTION": return HIDclient.DeviceStub.REQUESTRESULT.ERROR_DEVICESELECTION;
                            case "LOCKING": return HIDclient.DeviceStub.REQUESTRESULT.ERROR_LOCKING;
                            case "PREPROCESSING": return HIDclient.DeviceStub.REQUESTRESULT.ERROR_PREPROCESSING;
                            case "PROCESSING": return HIDclient.DeviceStub.REQUESTRESULT.ERROR_PROCESSING;
                            case "UNLOCKING": return HIDclient.DeviceStub.REQUESTRESULT.ERROR_UNLOCKING;
                        }
                        // An error state not in this list, or a missing state attribute, falls
                        // through to the generic ERROR_RESULT.
                        return HIDclient.DeviceStub.REQUESTRESULT.ERROR_RESULT;
                    }

                    xmlResult = xmldoc.SelectSingleNode("//HID/RESULT/TEXTINPUT_RESULT");
                    // The text is decoded and written back before the result code is checked, so a
                    // TIMEOUT or CANCEL reply still updates the caller's text with whatever the
                    // element holds.
                    text = HIDsys.DecodeText(xmlResult.InnerText);

                    XmlAttribute xmlResultBrief = xmlResult.Attributes.GetNamedItem("result") as XmlAttribute;
                    switch (xmlResultBrief.Value)
                    {
                        case "OK": return HIDclient.DeviceStub.REQUESTRESULT.OK;
                        case "TIMEOUT": return HIDclient.DeviceStub.REQUESTRESULT.REQUEST_TIMEDOUT;
                        case "CANCEL": return HIDclient.DeviceStub.REQUESTRESULT.REQUEST_CANCELLED;
                        // Server codes other than OK, TIMEOUT and CANCEL, such as ERROR_5, all
                        // collapse into ERROR_TEST here.
                        default: return HIDclient.DeviceStub.REQUESTRESULT.ERROR_TEST;
                    }

                }
                catch
                {
                    return HIDclient.DeviceStub.REQUESTRESULT.ERROR_CORRUPTRESULT;
                }
            } // end of function GetText	
        } // end of class Client

        //****************************************************************************************************

        public abstract class Server : HIDserver.DeviceProcessor
        {
            /// <summary>
            /// Holds the decoded validation pattern for the request being processed; ProcessRequest
            /// resets it on every call, including preprocessing calls.
            /// </summary>
            protected string regex;

            public Server(string _ID)
                : base("TEXTINPUT", _ID)
            {
                regex = "";
            }

            /// <summary>
            /// Implementations return 0 for OK, -1 for timeout, -2 for cancel, and other negative
            /// values for errors, which ProcessRequest reports as ERROR_n.
            /// </summary>
            public abstract int GetText(ref string text, string label, TimeoutInfo ti);                      // return 0 for OK; return negative for errors
            public abstract void SetImage(System.Drawing.Bitmap bitmap);

            public override int ProcessRequest(bool FLAGprepocessing, XmlNode n, ref string resultXml)
            {
                // clear validation regex
                regex = "";

                // The preprocessing pass only clears the regex and sends no reply text; the real
                // work happens on the non-preprocessing call.
                if (FLAGprepocessing) { return 0; }

                // parse timeout
                TimeoutInfo ti = new TimeoutInfo(TIMEOUTTYPE.NOTIMEOUT, 0);
                XmlAttribute xmlTimeout = n.Attributes.GetNamedItem("timeout") as XmlAttribute;
                // A timeout that cannot be parsed becomes 0 ms instead of failing the request.
                if (xmlTimeout != null) { try { ti.ms = int.Parse(xmlTimeout.Value); } catch { ti.ms = 0; } }
                XmlAttribute xmlTimeoutType = n.Attributes.GetNamedItem("timeouttype") as XmlAttribute;
                if (xmlTimeoutType != null)
                {
                    // Matching is case-insensitive, and a missing attribute keeps the NOTIMEOUT
                    // default set above.
                    switch (xmlTimeoutType.Value.ToUpper())
                    {
                        case "HARD": ti.type = TIMEOUTTYPE.HARD; break;
                        case "SOFT": ti.type = TIMEOUTTYPE.SOFT; break;
                        default: ti.type = TIMEOUTTYPE.NOTIMEOUT; break;
                    }
                }

                // parse input validation regex
                regex = "";
                XmlAttribute xmlRegex = n.Attributes.GetNamedItem("regex") as XmlAttribute;
                if (xmlRegex != null) { regex = HIDsys.DecodeText(xmlRegex.Value); }

                // parse input label
                string label = "";
                XmlAttribute xmlLabel = n.Attributes.GetNamedItem("label") as XmlAttribute;
                if (xmlLabel != null) { label = HIDsys.DecodeText(xmlLabel.Value); }

                // parse text
                XPathNavigator xpn = n.CreateNavigator();
                // With no TEXT child, the whole element's string value is decoded instead, so
                // requests without a TEXT element are still read.
                string text = (xpn.SelectSingleNode("TEXT") != null) ? HIDsys.DecodeText(xpn.SelectSingleNode("TEXT").Value) : HIDsys.DecodeText(xpn.Value);

                if (xpn.SelectSingleNode("IMAGE") != null)
                {
                    // An invalid base64 payload or image data throws here, out of ProcessRequest,
                    // before GetText is called.
                    byte[] imageByteArray = Convert.FromBase64String(xpn.SelectSingleNode("IMAGE").Value);

                    using (MemoryStream ms = new MemoryStream(imageByteArray))
                    {
                        // The bitmap is disposed as soon as SetImage returns, so an implementation
                        // that keeps the reference past that call would hold a disposed image.
                        using (Bitmap image = new Bitmap(ms))
                        {
                            SetImage(image);
                        }
                    }
                }

                // regex and any image are already set at this point, so the subclass's GetText can
                // call ValidateInput and show the image.
                int result = GetText(ref text, label, ti);

                switch (result)
                {
                    case 0:
                        // Only the OK reply carries text; timeout, cancel and error replies are
                        // empty elements.
                        text = HIDsys.EncodeText(text);
                        resultXml = "<TEXTINPUT_RESULT ID='" + this.ID + "' result='OK'>" + text + "</TEXTINPUT_RESULT>";
                        break;
                    case -1:
                        resultXml = "<TEXTINPUT_RESULT ID='" + this.ID + "' result='TIMEOUT' />";
                        break;
                    case -2:
                        resultXml = "<TEXTINPUT_RESULT ID='" + this.ID + "' result='CANCEL' />";
                        break;
                    default:
                        // The code is negated for the name, for example -5 gives result='ERROR_5';
                        // a positive code other than 0 also ends up here, giving ERROR_ followed
                        // by a minus sign.
                        resultXml = "<TEXTINPUT_RESULT ID='" + this.ID + "' result='ERROR_" + (-result).ToString() + "' />";
                        break;
                }
                // Always returns 0 once GetText has run; the outcome travels in resultXml, not in
                // the return value.
                return 0;
            } // end of function ProcessRequest

            public bool ValidateInput(string text)
            {
                // With no regex set, any text is accepted, including an empty string.
                if (regex == "") { return true; }

                try
                {
                    // The pattern can match anywhere in the text unless it has its own anchors, so
                    // a pattern like \d+ also accepts "abc1".
                    if (System.Text.RegularExpressions.Regex.IsMatch(
                        text,
                        this.regex,
                        System.Text.RegularExpressions.RegexOptions.None)
                    ) { return true; }

                    return false;
                }
                catch { return false; }
            } // end of ValidateInput
        } // end of class Server
    } // end of class HIDdevTEXTINPUT
}
