using GlobalBasics;
using GlobalFunctions;

namespace POSConnection.Payment
{
    /// <summary>
    /// Antwort auf den Tagesabschluss
    /// </summary>
    public class DayendResponse : PaymentResponse
    {

        /// <summary>
        /// Erzeugt eine neue Tagesabschlussantwort
        /// </summary>
        /// <param name="fullString">Antwort-Zeichenkette</param>
        public DayendResponse(string fullString)
            : base(fullString)
        {
        }

        /// <summary>
        /// Instantiates the matching response class.
        /// </summary>
        /// <param name="paramString">The param string.</param>
        /// <returns>instance of a PaymentResponse</returns>
        public override PaymentResponse CreateResponse(string paramString)
        {
            // Returns a DayendResponse, not a plain PaymentResponse, so responses made through
            // this factory keep the day-end type.
            return new DayendResponse(paramString);
        }
    }
}
