/*
 * Builds a POSTPAY request by writing typed fields into the PaymentRequest key store with Insert.
 * CreateResponse pairs the request with PostPayResponse. Integer document ids are written in
 * invariant culture. PayAmount falls back to TotalAmount until it is set explicitly.
 */
using GlobalFunctions;

namespace POSConnection.Payment
{
    public class PostpayRequest : PaymentRequest
    {
        public PostpayRequest(string fullstring) : base(fullstring) { }

        /// <summary>
        /// Starts from an empty string, so every key is added later through the setters.
        /// </summary>
        public PostpayRequest() : base(string.Empty) { }

        public PaymentRequest CreateRequest(string paymentString) {
            return new PostpayRequest(paymentString);
        }

        public override PaymentResponse CreateResponse(string FullString)
        {
            return new PostPayResponse(FullString);
        }

        public int DocumentNumber
        {
            get { return GetInt32Value("DOCID", 0); }
            // Uses invariant culture so the number text does not vary with the machine's regional
            // settings. The two setters below do the same.
            set { Insert("DOCID", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        public int DocumentNumberInvoice
        {
            get { return GetInt32Value("DOCID_INVOICE", 0); }
            set { Insert("DOCID_INVOICE", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        public int DocumentNumberDeliveryNote
        {
            get { return GetInt32Value("DOCID_DELIVERYNOTE", 0); }
            set { Insert("DOCID_DELIVERYNOTE", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        }

        public string KT4Type
        {
            get { return GetStrValue("KT4TYPE", string.Empty); }
            set { Insert("KT4TYPE", value); }
        }

        public byte PinCap
        {
            // Casts to byte, so under the default unchecked context a stored 300 reads as 44.
            get { return (byte)GetIntValue("PINCAP", 0); }
            set { Insert("PINCAP", value.ToString()); }
        }

        public string PaymentReference
        {
            get { return GetStrValue("PAYMENTREFERENCE", string.Empty); }
            set { Insert("PAYMENTREFERENCE", value); }
        }

        public string Iso1
        {
            get { return GetStrValue("ISO1", string.Empty); }
            set { Insert("ISO1", value); }
        }

        public string Iso2
        {
            get { return GetStrValue("ISO2", string.Empty); }
            set { Insert("ISO2", value); }
        }

        public decimal TotalAmount
        {
            get { return GetDecimalValue("TOTAMT", decimal.Zero); }
            // The setter passes 2 to Insert; PayAmount does the same.
            set { Insert("TOTAMT", value, 2); }
        }

        public decimal PayAmount
        {
            // TotalAmount is passed as PAYAMT's fallback. For example, with TOTAMT=50.00 and
            // PAYAMT never inserted, this reads 50.00.
            get { return GetDecimalValue("PAYAMT", TotalAmount); }
            set { Insert("PAYAMT", value, 2); }
        }
        public string LoyPan
        {
            get { return GetStrValue("LOYPAN", string.Empty); }
            set { Insert("LOYPAN", value); }
        }


        public override string Command
        {
            get { return "POSTPAY"; }
        }
    }
}
