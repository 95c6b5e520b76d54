/*
 * Builds the XML for a showmessagebox request: the box's color, button combination, type and text,
 * followed by a buttons block that matches the chosen combination. ToXML looks the combination up
 * in a dictionary, filled on first use, that maps each Buttonscombination value to a private
 * serializer. Each serializer emits its buttons through serializebutton, which turns
 * System.Drawing colors into hex strings via HexConverter. Each button pairs an English data_value
 * with a German label.
 */
using GlobalBasics;
using System;
using System.Collections.Generic;

using POSMessages;

namespace POSConnection.POSMessages
{
    public class PosMessageMessageBoxRequest : POSMessage
    {
        /// <summary>
        /// ToXML writes MsgBoxType, MsgBoxColor and Buttons with ToString, so the member names, not
        /// their numbers, reach the XML, and renaming a member changes the message text.
        /// </summary>
        public enum MessageBoxType
        {
            ATTENTION = 0,
            WARNING = 1,
            INFORMATION = 2,
            QUESTION = 3,
        }

        public enum MessageBoxColor
        {
            RED=0,
            BLUE=1,
            GREEN=2,
            YELLOW=3,
            WHITE=4,
            GRAY=5,
            BLACK=6,
            UNDEFINED=7,
        }

        public enum Buttonscombination
        {
            OK=0,
            OKCANCEL=1,
            ABORTRETRYIGNORE=2,
            YESNOCANCEL=3,
            YESNO=4,
            RETRYCANCEL=5
        }

        /// <summary>
        /// OK through IGNORE take the implicit values 0 to 6, and UNDEFINIED is 99. The names OK to
        /// IGNORE match the data_value strings the serializers write for their buttons.
        /// </summary>
        public enum Buttonclicked
        { 
            OK,
            CANCEL,
            YES,
            NO,
            ABORT,
            RETRY,
            IGNORE,
            UNDEFINIED=99,
        }

        public string Text { get; set; }
        public Buttonscombination Buttons { get; set; }
        public MessageBoxType MsgBoxType { get; set; }
        public MessageBoxColor MsgBoxColor { get; set; }

        public PosMessageMessageBoxRequest()
            : base()
        {

        }

        public PosMessageMessageBoxRequest(string XML)
            : base(XML)
        {
            this.setPOSMessage(this);
        }

        private void setPOSMessage(POSMessage msg)
        {
        }

        /// <summary>
        /// sender and DeviceType go only into the header. Each body element ends with
        /// Environment.NewLine, while the buttons block from a serializer is appended without line
        /// breaks.
        /// </summary>
        public string ToXML(string sender, DeviceTypeID.DeviceType DeviceType)
        {
            string msg = "<message>" + System.Environment.NewLine;
            msg += POSMessageHeader.XML(sender, "showmessagebox", DeviceType);

            msg += "<data>" + System.Environment.NewLine;

            msg += "   <color><![CDATA[" + MsgBoxColor.ToString() + "]]></color>" + System.Environment.NewLine;
            msg += "   <buttonscombination><![CDATA[" + Buttons.ToString() + "]]></buttonscombination>" + System.Environment.NewLine;
            msg += "   <messageboxtype><![CDATA[" + MsgBoxType.ToString() + "]]></messageboxtype>" + System.Environment.NewLine;
            // Text goes into a CDATA section unchanged, so characters such as < or & need no
            // escaping.
            msg += "   <text><![CDATA[" + Text + "]]></text>" + System.Environment.NewLine;

            // All six Buttonscombination members are registered, so any defined value yields a
            // buttons block; only a value cast from some other integer leaves the block out.
            if (this.SerializerDelegates.ContainsKey(this.Buttons))
            {
                msg += this.SerializerDelegates[this.Buttons].Invoke();
            }

            msg += "</data>" + System.Environment.NewLine;

            msg += "</message>";

            return msg;
        }

        protected delegate string ButtonCombinationSerializerDelegate();
        protected Dictionary<Buttonscombination, ButtonCombinationSerializerDelegate> serializerDelegates;
        /// <summary>
        /// Built on first access and then kept for this instance. The delegates are bound to this
        /// object, so each request has its own dictionary.
        /// </summary>
        protected Dictionary<Buttonscombination, ButtonCombinationSerializerDelegate> SerializerDelegates
        {
            get
            {
                if (this.serializerDelegates == null)
                {
                    this.serializerDelegates = new Dictionary<Buttonscombination, ButtonCombinationSerializerDelegate>();
                    this.serializerDelegates.Add(Buttonscombination.OK, this.SerializeOK);
                    this.serializerDelegates.Add(Buttonscombination.OKCANCEL, this.SerializeOKCancel);
                    this.serializerDelegates.Add(Buttonscombination.YESNO, this.SerializeYesNo);
                    this.serializerDelegates.Add(Buttonscombination.ABORTRETRYIGNORE, this.SerializeAbortRetryIgnore);
                    this.serializerDelegates.Add(Buttonscombination.RETRYCANCEL, this.SerializeRetryCancel);
                    this.serializerDelegates.Add(Buttonscombination.YESNOCANCEL, this.SerializeYesNoCancel);
                }
                return this.serializerDelegates;
            }
        }

        /// <summary>
        /// Every serializer wraps its buttons in a single buttons element with white text on a
        /// green background; only CANCEL in SerializeOKCancel and NO in SerializeYesNo use a red
        /// background.
        /// </summary>
        private string SerializeYesNoCancel()
        {
            string msg = string.Empty;
            // buttons
            msg += "<buttons>";
            msg += serializebutton(System.Drawing.Color.White, System.Drawing.Color.Green, "YES", "JA");
            msg += serializebutton(System.Drawing.Color.White, System.Drawing.Color.Green, "NO", "NEIN");
            msg += serializebutton(System.Drawing.Color.White, System.Drawing.Color.Green, "CANCEL", "ABBRECHEN");
            msg += "</buttons>";

            return msg;
        }

        private string SerializeRetryCancel()
        {
            string msg = string.Empty;
            // buttons
            msg += "<buttons>";
            msg += serializebutton(System.Drawing.Color.White, System.Drawing.Color.Green, "RETRY", "WIEDERHOLEN");
            msg += serializebutton(System.Drawing.Color.White, System.Drawing.Color.Green, "CANCEL", "ABBRECHEN");
            msg += "</buttons>";

            return msg;
        }

        private string SerializeAbortRetryIgnore()
        {
            string msg = string.Empty;
            // buttons
            msg += "<buttons>";
            msg += serializebutton(System.Drawing.Color.White, System.Drawing.Color.Green, "ABORT", "ABBRECHEN");
            msg += serializebutton(System.Drawing.Color.White, System.Drawing.Color.Green, "RETRY", "WIEDERHOLEN");
            msg += serializebutton(System.Drawing.Color.White, System.Drawing.Color.Green, "IGNORE", "IGNORIEREN");
            msg += "</buttons>";

            return msg;
        }

        private string SerializeOK()
        {
            string msg = string.Empty;

            // buttons
            msg += "<buttons>";
            msg += serializebutton(System.Drawing.Color.White, System.Drawing.Color.Green, "OK", "OK");
            msg += "</buttons>";

            return msg;
        }

        private string SerializeOKCancel()
        {
            string msg = string.Empty;

            // buttons
            msg += "<buttons>";
            msg += serializebutton(System.Drawing.Color.White, System.Drawing.Color.Green, "OK", "OK");
            msg += serializebutton(System.Drawing.Color.White, System.Drawing.Color.Red, "CANCEL", "ABBRECHEN");
            msg += "</buttons>";

            return msg;
        }

        private string SerializeYesNo()
        {
            string msg = string.Empty;

            // buttons
            msg += "<buttons>";
            msg += serializebutton(System.Drawing.Color.White, System.Drawing.Color.Green, "YES", "JA");
            msg += serializebutton(System.Drawing.Color.White, System.Drawing.Color.Red, "NO", "NEIN");
            msg += "</buttons>";

            return msg;
        }

        /// <summary>
        /// Writes red, green and blue as two upper-case hex digits each and drops alpha. For
        /// example, White (255,255,255) gives #FFFFFF and Green (0,128,0) gives #008000.
        /// </summary>
        private static string HexConverter(System.Drawing.Color c)
        {
            return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        /// <summary>
        /// The arguments go in this order: text color, background color, data_value, then label.
        /// Each one is written as its own CDATA element inside a single button element.
        /// </summary>
        private string serializebutton(System.Drawing.Color color, System.Drawing.Color backgroundcolor, string data_value, string label)
        {
            string msg = string.Empty;
            msg += "<button>";
            msg += string.Format("<color><![CDATA[{0}]]></color>", HexConverter(color));
            msg += string.Format("<backgroundcolor><![CDATA[{0}]]></backgroundcolor>", HexConverter(backgroundcolor));
            msg += string.Format("<data_value><![CDATA[{0}]]></data_value>", data_value);
            msg += string.Format("<label><![CDATA[{0}]]></label>", label);
            msg += "</button>";

            return msg;
        }
    }
}
