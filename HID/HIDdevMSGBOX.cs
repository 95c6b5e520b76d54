/*
 * Carries a message-box request between a client and a device server as small XML strings.
 * Client.MsgBox builds a MSGBOX element with MsgBox_ConstructRequestXML, wraps it in HID/REQ,
 * sends it through the inherited hidClient and maps the reply's HID/RESULT element to a
 * REQUESTRESULT. Server.ProcessRequest reads the same attributes back, using defaults where they
 * are missing, and decodes the body text. It then calls the abstract MsgBox that a concrete device
 * implements and answers with a MSGBOX_RESULT element whose result values OK, TIMEOUT and CANCEL
 * are the ones the client's switch recognises.
 */
using System;
using System.Xml;

namespace HID
{
    public class HIDdevMSGBOX
    {
        #region -------- ENUMS -------
        /// <summary>
        /// Enum members travel as their names: the client writes them with ToString and the server
        /// converts the attribute text back, so renaming a member changes the text the other side
        /// must parse.
        /// </summary>
        public enum TYPE : int { ATTENTION = 0, WARNING, INFORMATION, QUESTION };
        public enum COLOR : int { RED = 0, BLUE, GREEN, YELLOW, WHITE, GRAY, BLACK, UNDEFINED };
        public enum BUTTONSCOMBINATION : int { OK = 0, OKCANCEL, ABORTRETRYIGNORE, YESNOCANCEL, YESNO, RETRYCANCEL };
        /// <summary>
        /// UNDEFINIED (99) is the client's fallback when the reply's buttonclicked does not
        /// convert, and the server's starting value before the device's MsgBox runs.
        /// </summary>
        public enum BUTTONCLICKED : int { OK = 0, CANCEL, YES, NO, ABORT, RETRY, IGNORE, UNDEFINIED = 99 };
        #endregion

        public class Client : HIDclient.DeviceStub
        {
            /// <summary>
            /// Registers the stub under the device kind "MSGBOX" with the given ID, which is then
            /// written into every request.
            /// </summary>
            public Client(string _ID) : base("MSGBOX", _ID) { }


            /// <summary>
            /// Builds only the inner element; MsgBox adds the HID/REQ envelope. For example,
            /// INFORMATION, 5000, YESNO and WHITE give &lt;MSGBOX ID='..' timeout='5000'
            /// timeouttype='..' type='INFORMATION' buttonscombination='YESNO' color='WHITE' &gt;,
            /// then the encoded text and &lt;/MSGBOX&gt;.
            /// </summary>
            public string MsgBox_ConstructRequestXML(TYPE type, int timeout_ms, string text, BUTTONSCOMBINATION buttonscombination,
                                                        COLOR color, TIMEOUTTYPE timeouttype)
            {
                string xml = "";

                xml += "<MSGBOX";
                xml +=   " ID='" + ID + "'";
                xml += " timeout='" + timeout_ms + "' timeouttype='"+ HIDsys.TIMEOUTTYPExmlname(timeouttype) + "'";
                xml += " type='" + type + "'";
                xml += " buttonscombination='" + buttonscombination + "'";
                xml += " color='" + color + "'";
                xml += " >";

                // The server reverses this with HIDsys.DecodeText, so the two must change
                // together.
                string text_ = HIDsys.EncodeText(text);
                xml += text_;

                xml += "</MSGBOX>";

                return xml;
            }


            public REQUESTRESULT MsgBox(ref BUTTONCLICKED buttonclicked, TYPE type, int timeout_ms, string text, BUTTONSCOMBINATION buttons, COLOR color, TIMEOUTTYPE timeouttype)
            {
                // Without a connected hidClient nothing is built or sent.
                if (hidClient == null) return REQUESTRESULT.DEVICE_NOT_FOUND;

                string reqMSG = MsgBox_ConstructRequestXML(type, timeout_ms, text, buttons, color, timeouttype);
                reqMSG = "<HID><REQ>" + reqMSG + "</REQ></HID>";

                //  send & receive
                string resultMsg = "";
                // The same timeout_ms given to the device for the box also bounds the wait here;
                // any nonzero return is reported as a refused request without looking at
                // resultMsg.
                int rSR = hidClient.SendReceive(reqMSG, ref resultMsg, timeout_ms);
                if (rSR != 0) return REQUESTRESULT.ERROR_REQUEST_NACK;

                // Malformed XML, a missing RESULT or MSGBOX_RESULT node, or a missing attribute
                // all throw inside this block and end as ERROR_RESULT_NACK.
                try
                {
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(resultMsg);
                    XmlNode nRes = xmldoc.SelectSingleNode("//HID/RESULT");

                    XmlAttribute xa = (XmlAttribute)nRes.Attributes.GetNamedItem("brief");
                    // An ERROR brief is mapped by its state attribute to a busy code; an unlisted
                    // state gives ERROR_BUSY_UNDEFINED.
                    if (xa.Value == "ERROR")
                    {
                        string xastate = ((XmlAttribute)nRes.Attributes.GetNamedItem("state")).Value.ToString();
                        switch (xastate)
                        {
                            case "DEVICESELECTION": return REQUESTRESULT.ERROR_BUSY_DEVICESELECTION;
                            case "LOCKING": return REQUESTRESULT.ERROR_BUSY_LOCKING;
                            case "PREPROCESSING": return REQUESTRESULT.ERROR_BUSY_PREPROCESSING;
                            case "PROCESSING": return REQUESTRESULT.ERROR_BUSY_PROCESSING;
                            case "UNLOCKING": return REQUESTRESULT.ERROR_BUSY_UNLOCKING;
                        }
                        return REQUESTRESULT.ERROR_BUSY_UNDEFINED;
                    }


                    nRes = xmldoc.SelectSingleNode("//HID/RESULT/MSGBOX_RESULT");
                    xa = (XmlAttribute)nRes.Attributes.GetNamedItem("buttonclicked");
                    // buttonclicked is set before result is examined, so the caller receives it
                    // even on TIMEOUT or CANCEL.
                    buttonclicked = HIDsys.StringToEnum<HIDdevMSGBOX.BUTTONCLICKED>(xa.Value, BUTTONCLICKED.UNDEFINIED);

                    xa = (XmlAttribute)nRes.Attributes.GetNamedItem("result");
                    // The server's ERROR_n results, such as ERROR_3, match no case and fall
                    // through to the final return.
                    switch (xa.Value)
                    {
                        case "OK": return REQUESTRESULT.OK;
                        case "TIMEOUT": return REQUESTRESULT.ERROR_TIMEOUT_AUTOMATICALLY;
                        case "CANCEL": return REQUESTRESULT.ERROR_TIMEOUT_INTERRUPTED_BY_HOST;
                    }
                    return REQUESTRESULT.ERROR_REQUEST_ACCEPTED_DESPITE_SOME_TROUBLES;


                }
                catch
                {
                    return REQUESTRESULT.ERROR_RESULT_NACK;
                }

            }
        }
        //------------------------------------------------------------------------------
        public abstract class Server : HIDserver.DeviceProcessor
        {
            //------ FUNCTIONS MSGBOX-MODULE - to be defined by device's manufacturer ------
            public abstract int MsgBox(ref BUTTONCLICKED buttonclicked,
                                TYPE type, string text, BUTTONSCOMBINATION buttonscombination,
                                COLOR color, TimeoutInfo ti);
            //---------------------------------------------------------------------------
            public Server(string _ID)
                : base("MSGBOX", _ID)
            {

            }
            //---------------------------------------------------------------------------
            public override int ProcessRequest(bool FLAGprepocessing, XmlNode n, ref string resultXml)
            {
                // The preprocessing pass only accepts the request; the box is shown on the later
                // call with the flag false.
                if (FLAGprepocessing)
                {
                    return 0; //  accepted
                }


                // A missing timeout leaves 0 ms, and a non-numeric one is also reset to 0.
                TimeoutInfo ti = new TimeoutInfo(TIMEOUTTYPE.UNDEFINED, 0);

                XmlAttribute xa = (XmlAttribute)n.Attributes.GetNamedItem("timeout");
                if (xa != null)
                    try
                    {
                        ti.ms = int.Parse(xa.Value);
                    }
                    catch
                    {
                        ti.ms = 0;
                    }

                // Matched after ToUpper, so 'soft' becomes SOFT; any other value, or a missing
                // attribute, leaves UNDEFINED.
                xa = (XmlAttribute)n.Attributes.GetNamedItem("timeouttype");
                if (xa != null)
                    switch (xa.Value.ToUpper())
                    {
                        case "HARD": ti.type = TIMEOUTTYPE.HARD; break;
                        case "SOFT": ti.type = TIMEOUTTYPE.SOFT; break;
                        default: ti.type = TIMEOUTTYPE.UNDEFINED; break;
                    }

                // Missing or unconvertible attributes keep these defaults: OK buttons, INFORMATION
                // type, WHITE color.
                BUTTONSCOMBINATION buttonscombination = BUTTONSCOMBINATION.OK;
                TYPE type = TYPE.INFORMATION;
                COLOR color = COLOR.WHITE;
                xa = (XmlAttribute)n.Attributes.GetNamedItem("buttonscombination");
                if (xa != null) buttonscombination = HIDsys.StringToEnum<HIDdevMSGBOX.BUTTONSCOMBINATION>(xa.Value, HIDdevMSGBOX.BUTTONSCOMBINATION.OK);
                xa = (XmlAttribute)n.Attributes.GetNamedItem("type");
                if (xa != null) type = HIDsys.StringToEnum<HIDdevMSGBOX.TYPE>(xa.Value, HIDdevMSGBOX.TYPE.INFORMATION);
                xa = (XmlAttribute)n.Attributes.GetNamedItem("color");
                if (xa != null) color = HIDsys.StringToEnum<HIDdevMSGBOX.COLOR>(xa.Value, HIDdevMSGBOX.COLOR.WHITE);




                string text = n.InnerText;
                text = HIDsys.DecodeText(text);


                BUTTONCLICKED buttonclicked = BUTTONCLICKED.UNDEFINIED;
                // Return codes: 0 answered, -1 timed out, -2 cancelled; any other value is
                // reported as ERROR_ plus its negation, so -5 gives ERROR_5 and 3 gives ERROR_-3.
                int r = MsgBox(ref buttonclicked, type, text, buttonscombination, color, ti);
                switch (r)
                {
                    case 0: resultXml = "<MSGBOX_RESULT ID='" + ID + "' result='OK' buttonclicked='" + buttonclicked.ToString() + "' />"; break;
                    case -1: resultXml = "<MSGBOX_RESULT ID='" + ID + "' result='TIMEOUT' buttonclicked='" + buttonclicked.ToString() + "' />"; break;
                    case -2: resultXml = "<MSGBOX_RESULT ID='" + ID + "' result='CANCEL' buttonclicked='" + buttonclicked.ToString() + "' />"; break;
                    default: resultXml = "<MSGBOX_RESULT ID='" + ID + "' result='ERROR_" + ((-r)).ToString() + "' buttonclicked='" + buttonclicked.ToString() + "' />"; break;
                }

                // Returns 0 whatever the device reported; the outcome travels only in resultXml.
                return 0; //  completed
            }
        }
    }
}
