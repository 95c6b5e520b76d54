/*
 * Holds the fields of a card payment start request. The XML constructor fills them from an
 * incoming message; otherwise the caller sets them and ToXml writes them out as a
 * paymentcardstartrequest message. The parameterless constructor leaves every field at its default
 * for that second path.
 */
using System.Collections.Generic;
using GlobalBasics;
using GlobalBasics.Invoice;
using POSMessages;
using WebSocketSharp;

namespace POSConnection.POSMessages
{
    public class POSMessagePaymentCardStart : POSMessage
    {
        public decimal? Amount { get; set; }
        public bool QuickPayment { get; set; }
        public string Provider { get; set; }
        public int? NextDocumentNo { get; set; }
        public bool EnableTip { get; set; }
        public string Format { get; set; }
        public WebSocket Websocket { get; set; }
        public Invoice Invoice { get; set; }
        public POSMessagePaymentCardStart()
            : base()
        {

        }

        public POSMessagePaymentCardStart(string XML)
            : base(XML)
        {
            this.setPOSMessage(this);
        }

        private void setPOSMessage(POSMessage msg)
        {
            // When a node is missing, Amount, Provider, NextDocumentNo and Format stay null, while
            // QuickPayment and EnableTip fall back to false through GetValueOrDefault.
            this.Amount = XMLHelper.getAsDecimal(this.xPathNav, "message/data/amount", null);

            this.Provider = this.getAsString("message/data/provider", null);
            this.NextDocumentNo = this.getAsInt("message/data/nextdocumentno", null);
            this.QuickPayment = XMLHelper.getAsBoolean(this.xPathNav, "message/data/quickpayment", false).GetValueOrDefault(false);
            this.Format = this.getAsString("message/data/format", null);
            this.EnableTip = XMLHelper.getAsBoolean(this.xPathNav, "message/data/enabletip", false).GetValueOrDefault(false);
            // Invoice is built only when the node exists and stays null otherwise; ToXml likewise
            // appends the invoice only when it is non-null, so a parsed message without one writes
            // none back.
            if (this.xPathNav.SelectSingleNode("message/data/invoice") != null)
            {
                this.Invoice = new Invoice(this.xPathNav.SelectSingleNode("message/data/invoice"));
            }
        }

        public override void Run()
        {
            
        }

        /// <summary>
        /// Writes the elements without line breaks in a fixed order inside data: amount, provider,
        /// nextdocumentno, format, quickpayment, enabletip, then the optional invoice.
        /// </summary>
        public string ToXml()
        {
            string msg = "<message>";
            msg += POSMessageHeader.XML(GlobalBasics.DeviceTypeID.DeviceTypeToString(GlobalBasics.DeviceTypeID.DeviceType.UNDEFINED), "paymentcardstartrequest", GlobalBasics.DeviceTypeID.DeviceType.UNDEFINED);
            msg += "<data>";
            msg += "<amount>" + XMLHelper.ToString(this.Amount) + "</amount>";
            msg += "<provider>" + XMLHelper.ToString(this.Provider) + "</provider>";
            msg += "<nextdocumentno>" + XMLHelper.ToString(this.NextDocumentNo) + "</nextdocumentno>";
            msg += "<format>" + XMLHelper.ToString(this.Format) + "</format>";
            msg += "<quickpayment>" + XMLHelper.ToString(this.QuickPayment) + "</quickpayment>";
            msg += "<enabletip>" + XMLHelper.ToString(this.EnableTip) + "</enabletip>";
            if (this.Invoice != null) msg += this.Invoice.ToXML(false);
            msg += "</data>";
            
            msg+="</message>";
            return msg;
        }
    }
}
