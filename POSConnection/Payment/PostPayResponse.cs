/*
 * Exposes the fields of a POSTPAY reply as typed properties. Each property looks up one key
 * through the PaymentResponse helpers, so the object holds no state beyond the parsed string. Some
 * flags are derived from those values, such as NeedsTransend or the discount-customer check. The
 * static GetPayment turns a response into an InvoicePayment. PostpayRequest.CreateResponse builds
 * this type from the reply string.
 */
using System;
using GlobalFunctions;
using GlobalBasics.Invoice;

namespace POSConnection.Payment
{
    public class PostPayResponse : PaymentResponse
    {
        public PostPayResponse(string paramstring)
            : base(paramstring) { }

        /// <summary>
        /// Returns a new PostPayResponse parsed from the given string, so code holding any instance
        /// can parse another reply of the same kind.
        /// </summary>
        public override PaymentResponse CreateResponse(string paramString)
        {
            return new PostPayResponse(paramString);
        }

        /// <summary>
        /// Passes the ParameterString's fullString on to the string constructor, so both
        /// constructors parse the same text.
        /// </summary>
        public PostPayResponse(GlobalFunctions.ParameterString paramString)
            : this(paramString.fullString) { }

        /// <summary>
        /// True when TENDERCODE or TENDERTYPE is missing or empty, or when HasReference is set. For
        /// example, a reply with TENDERCODE=5 and an empty TENDERTYPE needs a transend.
        /// </summary>
        public override bool NeedsTransend
        {
            get
            {
                return (string.IsNullOrEmpty(TenderCode) || string.IsNullOrEmpty(TenderType)) || HasReference;
            }
        }
        /// <summary>
        /// Signed and CollectiveDeliveryNoteNeeded require a value above zero, while the REQ* flags
        /// below accept any non-zero value. A stored -1 therefore makes Signed false but
        /// MilesRequired true.
        /// </summary>
        public bool Signed { get { return GetIntValue("SIGNED") > 0; } }
        public bool CollectiveDeliveryNoteNeeded
        {
            get { return GetIntValue("COLDEVNOTE") > 0; }
        }
        /// <summary>
        /// Tests the raw PAYAMT text rather than PayAmount, which reads as zero when the key is
        /// empty. This lets a payment amount of exactly zero be told apart from one that was never
        /// sent.
        /// </summary>
        public bool HasPayAmount
        {
            get { return !string.IsNullOrEmpty(GetStrValue("PAYAMT", string.Empty)); }
        }
        public decimal PayAmount
        {
            get { return GetDecimalValue("PAYAMT", decimal.Zero); }

        }
        public decimal TipAmount
        {
            get { return GetDecimalValue("TIPAMOUNT", decimal.Zero); }
        }

        public string Iso1
        {
            get { return GetStrValue("ISO1", string.Empty); }
        }

        public string Iso2
        {
            get { return GetStrValue("ISO2", string.Empty); }
        }

        public string TenderCode
        {
            get { return GetStrValue("TENDERCODE", string.Empty); }
        }
        public string TenderType
        {
            get { return GetStrValue("TENDERTYPE", string.Empty); }
        }
        public bool MilesRequired
        {
            get { return GetInt32Value("REQMILES") != 0; }
        }

        public bool DriverRequired
        {
            get { return GetInt32Value("REQDRIVER") != 0; }
        }

        public bool PlateRequired
        {
            get { return GetInt32Value("REQPLATE") != 0; }
        }

        public int Receipts
        {
            get { return GetInt32Value("RECEIPTS"); }
        }
        public string DocumentTypeAsString
        {
            get { return GetStrValue("DOCTYPE", "L"); }
        }
        /// <summary>
        /// Tests only whether the key exists, whereas DocumentTypeAsString reads "L" when it is
        /// absent.
        /// </summary>
        public bool HasDocumentType
        {
            get { return parsedString.ContainsKey("DOCTYPE"); }
        }

        /// <summary>
        /// Checks only that the key exists. A TENDERTYPE key with an empty value counts here, yet
        /// NeedsTransend still treats that value as missing.
        /// </summary>
        public bool HasTenderType
        {
            get
            {
                return parsedString.ContainsKey("TENDERTYPE");
            }
        }

        /// <summary>
        /// Convert.ToByte throws an OverflowException when CUSTYPE reads outside 0–255. PaymentType
        /// reads the same key but passes 1 to the lookup.
        /// </summary>
        public byte CustomerType
        {
            get { return Convert.ToByte(GetInt32Value("CUSTYPE")); }
        }

        public string CustomerPlate
        {
            get { return GetStrValue("CUSPLATE", string.Empty); }
        }

        public bool HasCustomerPlate
        {
            get { return !string.IsNullOrEmpty(CustomerPlate); }
        }

        public int CustomerNumber
        {
            get { return GetInt32Value("CUSNO"); }
        }
        public string CustomerName
        {
            get { return GetStrValue("CUSNAME", string.Empty); }
        }

        public string CustomerLocation
        {
            get { return GetStrValue("CUSLOC", string.Empty); }
        }

        public string CardFormat
        {
            get { return GetStrValue("CARDFMT", string.Empty); }
        }
     
        /// <summary>
        /// Returns null when the DRIVERID text is empty; otherwise it returns the parsed integer.
        /// </summary>
        public int? DriverId
        {
            get
            {
                return string.IsNullOrEmpty(GetStrValue("DRIVERID")) ? (int?)null : GetInt32Value("DRIVERID");
            }
        }

        public string VehicelNo
        {
            get { return GetStrValue("VEHICLENO", string.Empty); }
        }
        public string TerminalId
        {
            get { return GetStrValue("TID", string.Empty); }
        }
        /// <summary>
        /// -1 is passed to the lookup and treated as "no mileage", so a stored value of -1 also
        /// reads as null.
        /// </summary>
        public int? Mileage
        {
            get { 
                int? returnValue = null;
                if (GetInt32Value("MILEAGE", -1) != -1)
                {
                     returnValue = GetInt32Value("MILEAGE", -1);
                }
                return returnValue;
            }
        }

        public int CardNo { get { return GetInt32Value("CARDNO"); } }

        /// <summary>
        /// Casts directly to byte rather than using Convert.ToByte as CustomerType does. Under the
        /// default unchecked context, 256 therefore reads as 0.
        /// </summary>
        public byte DeliveryNoteType {
            get { return (byte)GetIntValue("DELIVERYNOTETYPE"); }
        }

        public bool HasDeliveryNoteType
        {
            get { return !string.IsNullOrEmpty(GetStrValue("DELIVERYNOTETYPE", string.Empty)); }
        }

        /// <summary>
        /// Inverted flag: true only when ISLOCALCUSTOMER reads 0.
        /// </summary>
        public bool IsCardServerCustomer
        {
            get { return GetIntValue("ISLOCALCUSTOMER") == 0; }
        }

        /// <summary>
        /// A payment type of 3, 4 or 5 counts as a discount customer; every other value, including
        /// the PaymentType default of 1, does not.
        /// </summary>
        public static bool IsDiscountCus(int PaymentType)
        {
                return (PaymentType == 4
                        || PaymentType == 3
                        || PaymentType == 5
                    );
        }
        public bool IsDiscountCustomer
        {
            get
            {
                return IsDiscountCus(PaymentType);
            }
        }

        public int PaymentType
        {
            get { return GetInt32Value("CUSTYPE", 1); }
        }
        
        #region Converter Functions

        /// <summary>
        /// Always copies PayAmount. TenderCode and TenderType are copied only when they are
        /// non-empty, so otherwise the new InvoicePayment keeps its own initial values for them.
        /// </summary>
        public static InvoicePayment GetPayment(PostPayResponse response)
        {
            InvoicePayment newPayment = new InvoicePayment();
            newPayment.Amount = response.PayAmount;
            
            if (!string.IsNullOrEmpty(response.TenderCode))
                newPayment.TenderCode = response.TenderCode;

            if (!string.IsNullOrEmpty(response.TenderType))
                newPayment.TenderType = response.TenderType;

            return newPayment;
        }

        #endregion

        /// <summary>
        /// Both protected flags are true only for an exact value of 1. The lookup is passed 1, and
        /// a value of 2 reads as false.
        /// </summary>
        protected bool IsMsrUsed
        {
            get { return GetIntValue("ISMSRPRESENT", 1) == 1; }
        }

        protected bool IsOnlineTransaction
        {
            get { return GetIntValue("ISONLINETRANSACTION", 1) == 1; }
        }

        /// <summary>
        /// Prefers DRIVERNO and falls back to DRIVERID, with -1 meaning "not set" in both. For
        /// example, DRIVERNO reading -1 and DRIVERID reading 12 gives 12; if both read -1, the
        /// result is null.
        /// </summary>
        public int? DriverNumber
        {
            get
            {
                int? returnValue = null;
                if (GetInt32Value("DRIVERNO", -1) != -1)
                {
                    returnValue = GetInt32Value("DRIVERNO", -1);
                }
                if (returnValue.HasValue)
                {
                    return returnValue;
                }
                else
                {
                    if (GetInt32Value("DRIVERID", -1) != -1)
                    {
                        returnValue = GetInt32Value("DRIVERID", -1);
                    }
                    return returnValue;
                }
            }
        }

        /// <summary>
        /// Tests the raw CUSNO text, not CustomerNumber, so any non-empty value counts as having a
        /// customer.
        /// </summary>
        public bool HasCustomer
        {
            get
            {
                return !string.IsNullOrEmpty(GetStrValue("CUSNO", string.Empty));
            }
        }

        public bool HasLoyPoints
        {
            get
            {
                return !string.IsNullOrEmpty(GetStrValue("LOYNEWPTS", string.Empty));
            }
        }
    }

}
