/*
 * Reads a READCARD reply, exposing the ISO1 and ISO2 values. A flag for each reports whether that
 * value is non-empty.
 */
using GlobalFunctions;
namespace POSConnection.Payment
{
    public class ReadCardResponse : PaymentResponse
    {
        public ReadCardResponse(string fullstring) : base(fullstring) { }

        public override PaymentResponse CreateResponse(string paramString)
        {
            return new ReadCardResponse(paramString);
        }
        /// <summary>
        /// Each flag is true only when its text is non-empty, since an absent key reads as an empty
        /// string.
        /// </summary>
        public bool ISO2IsRead { get { return !string.IsNullOrEmpty(ISO2);} }
        public bool ISO1IsRead { get { return !string.IsNullOrEmpty(ISO1);} }
        public string ISO2 { get { return GetStrValue("ISO2", string.Empty); } }
        public string ISO1 { get { return GetStrValue("ISO1", string.Empty); } }
    }
}
