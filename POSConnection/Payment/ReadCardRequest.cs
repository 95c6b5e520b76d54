/*
 * Describes a request carrying the READCARD command and no fields of its own. Its CreateResponse
 * parses the reply as a ReadCardResponse.
 */
using GlobalFunctions;
namespace POSConnection.Payment
{

    public class ReadCardRequest : PaymentRequest
    {
        public ReadCardRequest(string fullstring) : base(fullstring) { }

        public ReadCardRequest() : base(string.Empty) { }

        public PaymentRequest CreateRequest(string paymentString)
        {
            return new ReadCardRequest(paymentString);
        }

        public override PaymentResponse CreateResponse(string FullString)
        {
            return new ReadCardResponse(FullString);
        }

        public override string Command
        {
            get { return "READCARD"; }
        }
    }
}
