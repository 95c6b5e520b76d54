using System;
using System.Collections.Generic;
using System.Linq;
using GlobalBasics;
using GlobalFunctions;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;

namespace POSConnection.Payment
{
    /// <summary>
    /// Basisklasse für Schnittstellenanforderungen
    /// </summary>
    public class PaymentRequest : ParameterString
    {
        /// <summary>
        /// Erstellt eine neue Liste von Strings aus allen Think-In-Zeilen, beginnend mit der Angegeben
        /// </summary>
        /// <param name="Prefix">Praefix</param>
        /// <returns>Zeilen</returns>
        public List<string> CreateLines(String Prefix)
        {
            List<string> Lines = new List<string>();

            // Reads the keys Prefix00 through Prefix98 in order, so Prefix99 is never read.
            // Missing keys are skipped, which closes gaps. For example, RECPRT00 and RECPRT05 give
            // a two-item list.
            for (Int32 i = 00; i <= 98; i++)
            {
                String LineItem = GetStrValue(Prefix + i.ToString("00"), null);
                if (LineItem != null)
                {
                    Lines.Add(LineItem);
                }
            }

            return Lines;
        }

        /// <summary>
        /// Erstellt eine neue Quittungszeile aus dem Think-In-Eintrag
        /// </summary>
        /// <param name="rawLine"></param>
        /// <returns>Quittungs-/Bonzeile</returns>
        public ReceiptLine CreatePrintLine(string rawLine)
        {
            // Starts from the raw line. Only the [FF] and plain-text branches below replace it.
            ReceiptLine Item = new ReceiptLine(rawLine);

            if (System.Text.RegularExpressions.Regex.IsMatch(rawLine, @"\[B(?<barcodetype>(\[.+\])):(?<barcodeno>(.+))\]"))
            {
                System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(rawLine, @"\[B?(\[(?<barcodetype>(.+))\]):(?<barcodeno>(.+))\]");
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(rawLine, @"\[B:(?<barcodeno>(.+))\]"))
            {
                System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(rawLine, @"\[B:(?<barcodeno>(.+))\]");
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(rawLine, @"\[I:.+\]", System.Text.RegularExpressions.RegexOptions.None))
            {
                string path = System.Text.RegularExpressions.Regex.Match(rawLine, @"\[I:(.+)\]", System.Text.RegularExpressions.RegexOptions.None).Groups[1].Value;
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(rawLine, @"\[FF\]", System.Text.RegularExpressions.RegexOptions.None))
                Item = new ReceiptLine(string.Empty);
            else ///Ignore all rawLine,No BARCODE,ONLY TEXT!!! Conactenate with [_X:ID]Text1 [ma]Text2
            {
                Item = new ReceiptLine(rawLine);
                // Keeps the text after the first ']' that is not followed by '['. For example,
                // "[a][b]Text" gives "Text" and "[_X:1]Hello" gives "Hello". A line without such a
                // match keeps its raw text.
                if (System.Text.RegularExpressions.Regex.IsMatch(rawLine, @"](?<text>([^\[].*)$)"))
                    Item = new ReceiptLine(System.Text.RegularExpressions.Regex.Match(rawLine, @"](?<text>([^\[].*)$)").Groups["text"].Value);
            }
            if (Item != null)
            {
                return Item;
            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// The getter covers both RECPRT and PRINT lines. The setter only writes RECPRTxx from 00
        /// upward and removes no existing keys, and CreateLines reads back only indexes 00 to 98.
        /// </summary>
        public List<ReceiptLine> Lines
        {
            get
            {
                List<ReceiptLine> Lines = new List<ReceiptLine>();
                var rawStrings = this.LinesRaw;

                foreach (var item in rawStrings)
                {
                    ReceiptLine printLine = this.CreatePrintLine(item);
                    Lines.Add(printLine);
                }
                return Lines;
            }

            set
            {
                for (int i = 0; i < value.Count; i++)
                {
                    ReceiptLine line = value[i];
                    this.Insert(string.Format("RECPRT{0:00}", i), line.Content);
                }
            }
        }


        // which is displayed on the bottom of receipt
        public List<string> FooterLinesRaw
        {
            get
            {
                // FOOTERPRINT lines come before FOOTERRECPRT lines.
                List<string> footerLines = this.CreateLines("FOOTERPRINT");
                footerLines = footerLines.Concat(this.CreateLines("FOOTERRECPRT")).ToList();

                return footerLines;
            }
        }

        // which is displayed on the top of receipt
        public List<string> HeaderLinesRaw
        {
            get
            {
                // HEADERPRINT lines come before HEADERRECPRT lines.
                List<string> headerLines = this.CreateLines("HEADERPRINT");
                headerLines = headerLines.Concat(this.CreateLines("HEADERRECPRT")).ToList();

                return headerLines;
            }
        }

        // die eigentlichen Belegzeilen
        public List<string> LinesRaw
        {
            get
            {
                // RECPRT lines come before PRINT lines.
                List<string> lines = this.CreateLines("RECPRT");
                lines = lines.Concat(this.CreateLines("PRINT")).ToList();

                return lines;
            }
        }

        /// <summary>
        /// Initialisiert eine neue Anforderung
        /// </summary>
        /// <param name="ParamString">Anforderungszeichenkette</param>
        public PaymentRequest(string ParamString)
            : base(ParamString)
        {
            // Command is virtual. A derived override therefore runs here before the derived
            // constructor body. The base getter writes back the parsed CMD, which is empty if it
            // is absent.
            this.Insert("CMD", Command);
            this.Insert("CLIENTTYPE", ClientType.ToString());
            
            IPAddress localIpAddress = IPAddress.Parse("127.0.0.1");
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up && networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    IPInterfaceProperties addressInterfaceProperties = networkInterface.GetIPProperties();
                    foreach (UnicastIPAddressInformation address in addressInterfaceProperties.UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            localIpAddress = address.Address;
                            break; 
                        }

                    }
                    // The inner break only leaves the address loop. This break ends the interface
                    // scan once a non-loopback IPv4 address is found.
                    if (!IPAddress.IsLoopback(localIpAddress)) break;
                }
            }

            this.Insert("IPADDRESS", localIpAddress.ToString());
        }

        /// <summary>
        /// Gets the clienttype.
        /// </summary>
        /// <value>The client type.</value>
        public static byte ClientType
        {
            get
            {
                // Always 1.
                return 1;
            }
        }

        /// <summary>
        /// Initialisiert eine leere Anforderung
        /// </summary>
        public PaymentRequest()
            : this(String.Empty)
        {
            // The chained constructor has already set IPADDRESS from the interface scan. Here it
            // is overwritten by the first IPv4 address of the DNS host entry, and it is kept only
            // when DNS returns none.
            this.Insert("CLIENTTYPE", ClientType.ToString());

            IPHostEntry ipHostEnty = Dns.GetHostEntry(Dns.GetHostName());

            foreach (IPAddress address in ipHostEnty.AddressList)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    // set request ipaddress
                    this.Insert("IPADDRESS", address.ToString());
                    break;
                }
            }
        }

        /// <summary>
        /// Gets the current sequence no.
        /// </summary>
        /// <value>The current sequence no.</value>
        public static Int32 CurrentSeqNo
        {
            get
            {
                // The shared counter is read under the same lock that GenerateNewSeqNo uses.
                lock (Lock)
                {
                    return mSeqNo;
                }
            }
        }

        /// <summary>
        /// Generates the new sequence no.
        /// </summary>
        /// <value>The generate new sequence no.</value>
        public static Int32 GenerateNewSeqNo
        {
            get
            {
                lock (Lock)
                {
                    // Pre-increment under the lock gives each caller a distinct number. The
                    // counter starts at 1000, so the first value is 1001.
                    return ++mSeqNo;
                }
            }
        }

        /// <summary>
        /// Kommando
        /// </summary>
        public virtual String Command
        {
            get
            {
                return GetStrValue("CMD", string.Empty);
            }
        }

        public virtual string CommandName
        {
            get
            {
                return Command;
            }
        }

        /// <summary>
        /// 1, wenn das Kommando uebergeben wurde
        /// </summary>
        public bool CommandPassed
        {
            get
            {
                return Command != String.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the count of items.
        /// </summary>
        /// <value>The item count.</value>
        public int ItemCount
        {
            get
            {
                return GetInt32Value("ITEMS", 0);
            }
            set
            {
                Insert("ITEMS", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the count of payments.
        /// </summary>
        /// <value>The payment count.</value>
        public int PaymentCount
        {
            get
            {
                return GetInt32Value("PAYMENTS", 0);
            }
            set
            {
                Insert("PAYMENTS", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the serialized items.
        /// </summary>
        /// <value>The items.</value>
        public SerializedProductList Items
        {
            get 
            {
                SerializedProductList items = new SerializedProductList();
                // Keys are 1-based (ITEM01, ITEM02, and so on) and ItemCount bounds the read. A
                // missing key yields an empty ParameterString.
                for (int i = 0; i < ItemCount; i++)
                {
                    ParameterString parameterstring = new ParameterString(GetStrValue(string.Format("ITEM{0:00}", (i + 1)), string.Empty),'=',';');
                    items.Add(new SerializedProduct(parameterstring));
                }
                return items;
            }
            set
            {
                for (int i = 0; i < value.Count; i++)
                {
                    SerializedProduct product = value[i];

                    this.Insert(string.Format("ITEM{0:00}", (i + 1)),product.ParameterString);
                }
                // The count is written after the items. Stale higher ITEMxx keys from an earlier,
                // longer list stay in the string but are not read, because ItemCount bounds the
                // read.
                ItemCount = value.Count;
            }
        }

        /// <summary>
        /// Gets or sets the operator id.
        /// </summary>
        /// <value>The operator id.</value>
        public int OperatorId
        {
            get
            {
                return GetInt32Value("OPID", 0);
            }
            set
            {
                // Written with the invariant culture.
                Insert("OPID", value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Gets or sets the id of the pinpad.
        /// </summary>
        /// <value>The pinpad id.</value>
        public String PinpadId
        {
            get
            {
                return GetStrValue("PPID", String.Empty);
            }
            set
            {
                Insert("PPID", value);
            }
        }

        /// <summary>
        /// Gets or sets the provider id.
        /// </summary>
        /// <value>The provider id.</value>
        public String ProviderId
        {
            get
            {
                return GetStrValue("PROVIDER", String.Empty);
            }
            set
            {
                Insert("PROVIDER", value);
            }
        }

        /// <summary>
        /// 1, wenn die Anbieter-ID uebergeben wurde
        /// </summary>
        public Boolean ProviderIdPassed
        {
            get
            {
                return ProviderId != String.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the SEQ no.
        /// </summary>
        /// <value>The SEQ no.</value>
        public int SeqNo
        {
            get
            {
                // Reading has a side effect. If SEQNO is absent or 0, a new number is drawn from
                // the shared counter and stored, so later reads return that same number.
                if (!SeqNoPassed) SeqNo = GenerateNewSeqNo;
                return GetInt32Value("SEQNO", 0);
            }
            set
            {
                Insert("SEQNO", value.ToString());
            }
        }

        /// <summary>
        /// 1, wenn die Seq-Nr. uebergeben wurde
        /// </summary>
        public bool SeqNoPassed
        {
            get
            {
                // A SEQNO of 0 counts as not passed.
                return GetInt32Value("SEQNO", 0) != 0;
            }
        }

        /// <summary>
        /// Gets or sets the terminal id.
        /// </summary>
        /// <value>The terminal id.</value>
        public String TerminalId
        {
            get
            {
                return GetStrValue("TID", String.Empty);
            }
            set
            {
                Insert("TID", value);
            }
        }

        public string Language
        {
            get
            {
                return GetStrValue("LANGUAGE", string.Empty);
            }
            set
            {
                this.Insert("LANGUAGE", value);
            }
        }  

        /// <summary>
        /// 1, wenn die Terminal-ID uebergeben wurde
        /// </summary>
        public bool TerminalIdPassed
        {
            get
            {
                return TerminalId != String.Empty;
            }
        }

        /// <summary>
        /// Transforms a list of products to a ParameterString.
        /// </summary>
        /// <param name="products">The products.</param>
        /// <returns>serialized parameterstring</returns>
        public static ParameterString SerializeItem(List<GlobalBasics.Invoice.InvoiceItem> products)
        {
            // Add information about product to parameterString
            var itemString = new ParameterString(string.Empty);
            // Uses the same layout the Items getter reads: an ITEMS count plus 1-based ITEMxx
            // entries.
            itemString.Insert("ITEMS", products.Count.ToString());
            for (int i = 0; i < products.Count; i++)
            {
                SerializedProduct serializedProduct = new SerializedProduct(products[i]);
                //Item estrezzata con '=' and ';'
                ///Tutto in ITEMXX la stringa chiave=valore etc.
                itemString.Insert("ITEM" + string.Format("{0:00}", (i + 1)), serializedProduct.ToString());
            }

            return itemString;
        }

        /// <summary>
        /// Instantiates the matching response class.
        /// </summary>
        /// <param name="FullString">The full string.</param>
        /// <returns>instance of a PaymentResponse</returns>
        public virtual PaymentResponse CreateResponse(String FullString)
        {
            // Derived requests can override this to return their own response type.
            return new PaymentResponse(FullString);
        }

        /// <summary>
        /// Retrieves a string representing the content of this object
        /// </summary>
        /// <returns>String representing the object</returns>
        public override String ToString()
        {
            // Returns the current full parameter string, including the values inserted by the
            // constructors.
            return base.fullString;
        }
        private static Object Lock = new Object();
        /// <summary>
        /// Shared by all requests in the process.
        /// </summary>
        private static Int32 mSeqNo = 1000;
    }
}
