using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using GlobalBasics;
using GlobalFunctions;

namespace POSConnection.Payment
{
    /// <summary>
    /// Anforderung für den Tagesabschluss
    /// </summary>
    public class DayEndRequest : PaymentRequest
    {
        /// <summary>
        /// The parameterless form hands an empty request string to the base class.
        /// </summary>
        public DayEndRequest()
            : this(String.Empty)
        {
        }
        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>The command.</value>
        public override String Command
        {
            get
            {
                // Always DAYENDFORCED, whatever parameter string the request was built from.
                return "DAYENDFORCED";
            }
        }

        /// <summary>
        /// Erzeugt eine neue Tagesabschlussanforderung
        /// </summary>
        /// <param name="param">Anforderungszeichenkette</param>
        public DayEndRequest(string param)
            : base(param)
        {
        }

        /// <summary>
        /// Instantiates the matching request class.
        /// </summary>
        /// <param name="paymentString">The payment string.</param>
        /// <returns>instance of a DayEndRequest</returns>
        public PaymentRequest CreateRequest(string paymentString)
        {
            // Declared without override, so it is reached only through a DayEndRequest reference.
            return new DayEndRequest(paymentString);
        }

        /// <summary>
        /// Instantiates the matching response class.
        /// </summary>
        /// <param name="FullString"></param>
        /// <returns>
        /// instance of a PaymentResponse
        /// </returns>
        public override PaymentResponse CreateResponse(string FullString)
        {
            // A day-end request is answered by a DayendResponse, so the reply string is parsed by
            // that class.
            return new DayendResponse(FullString);
        }
    }
}
