using System;
using System.Collections.Generic;
using System.Linq;
using GlobalBasics;
using GlobalFunctions;
using System.Text.RegularExpressions;

namespace POSConnection.Payment
{
    /// <summary>
    /// Basisklasse fuer Schnittstellenantworten
    /// </summary>
    public class PaymentResponse : ParameterString
    {
        /// <summary>
        /// Erstellt ein neues Antworten-Objekt
        /// </summary>
        /// <param name="ParamString">String</param>
        public PaymentResponse(string ParamString)
            :base( ParamString )
        {
        }

        /// <summary>
        /// Erstellt ein NULL-Objekt
        /// </summary>
        protected PaymentResponse()
            : this(String.Empty)
        {
        }

        /// <summary>
        /// Factory that subclasses override to return their own response type. The base class
        /// returns a plain PaymentResponse.
        /// </summary>
        public virtual PaymentResponse CreateResponse(string paramString)
        {
            return new PaymentResponse(paramString);
        }

        #region Semended parameters, that can be overridden
        /// <summary>
        /// true, wenn Transend-Daten ausstehen die vom ax_proxy noch abgerufen werden müssen
        /// </summary>
        public Boolean NeedsBonData
        {
            // Any nonzero NEEDSBONDATA counts as true. A missing key gives false.
            get { return GetIntValue("NEEDSBONDATA", 0) != 0; }
        }

        /// <summary>
        /// Gets the journal lines.
        /// </summary>
        /// <value>The journal lines.</value>
        public List<string> JournalLines
        {
            get
            {
                List<string> listOfStrings = new List<string>();
                // Reads the keys JOURNAL00 to JOURNAL98 in order. For example, i = 7 gives
                // JOURNAL07. Absent and empty entries are skipped, so a list index need not match
                // the key number.
                for (Int32 i = 0; i <= 98; i++)
                {
                    String JournalLine = GetStrValue("JOURNAL" + i.ToString("00"), null);
                    if (!string.IsNullOrEmpty(JournalLine))
                    {
                        listOfStrings.Add(JournalLine);
                    }
                }

                return listOfStrings;
            }
        }

        /// <summary>
        /// <see langword="true"/> when the lines from the request should /be added
        /// to the header lines from the response.
        /// </summary>
        public bool OmitHeaderLines { get { return GetIntValue("OMITHEADERLINES", 0) == 1; } }

        /// <summary>
        /// <see langword="true"/> when the lines from the request should /be added
        /// to the footer lines from the response.
        /// </summary>
        public bool OmitFooterLines { get { return GetIntValue("OMITFOOTERLINES", 0) == 1; } }

        /// <summary>
        /// Gets the reference number.
        /// </summary>
        /// <value>The reference number.</value>
        public string ReferenceNumber
        {
            get
            {
                return GetStrValue("REFNO", string.Empty);
            }
        }

        /// <summary>
        /// true, wenn eine Referenznummer uebergeben wurde
        /// </summary>
        public bool HasReference
        {
            get
            {
                // An empty REFNO counts as no reference.
                return !string.IsNullOrEmpty(ReferenceNumber);
            }
        }

        /// <summary>
        /// true, wenn Transend-Daten ausstehen
        /// </summary>
        public virtual bool NeedsTransend
        {
            get
            {
                // Subclasses may override this. Here a reference alone means transend data is
                // pending.
                return HasReference;
            }
        }

        /// <summary>
        /// Gets the result code.
        /// </summary>
        /// <value>The result code.</value>
        public virtual int ResultCode
        {
            get
            {
                // A missing RC yields 0, which is neither success (1) nor pending (8).
                return GetInt32Value("RC", 0);
            }
        }

        /// <summary>
        /// true, wenn die Transaktion noch aussteht
        /// </summary>
        public bool TransactionPending
        {
            get
            {
                // Result code 8 marks a pending transaction.
                return ResultCode == 8;
            }
        }

        /// <summary>
        /// Gets the count of items.
        /// </summary>
        /// <value>The item count.</value>
        public int ItemCount
        {
            get
            {
                return GetInt32Value("ITEMS", 0);
            }
        }

        /// <summary>
        /// Gets the serialized items.
        /// </summary>
        /// <value>The items.</value>
        public SerializedProductList Items
        {
            get
            {
                SerializedProductList items = new SerializedProductList();
                // Item keys are one-based: i = 0 reads ITEM01. A count of 0 or less gives an empty
                // list. Each item value is parsed again as key=value pairs separated by ';'.
                for (int i = 0; i < ItemCount; i++)
                {
                    ParameterString parameterstring = new ParameterString(GetStrValue(string.Format("ITEM{0:00}", (i + 1)), string.Empty), '=', ';');
                    items.Add(new SerializedProduct(parameterstring));
                }
                return items;
            }
        }

        /// <summary>
        /// Gets the provider.
        /// </summary>
        /// <value>The provider.</value>
        public string Provider
        {
            get
            {
                return GetStrValue("PROVIDER", string.Empty);
            }
        }

        /// <summary>
        /// Gets the message for the operator.
        /// </summary>
        /// <value>The operator message.</value>
        public virtual string OperatorMessage
        {
            get
            {
                // Falls back to RCMESS when OPMESS is absent.
                return GetStrValue("OPMESS", ResultCodeMessage);
            }
        }

        /// <summary>
        /// Gets the count of receipts.
        /// </summary>
        /// <value>The receipts.</value>
        public int Receipts
        {
            get
            {
                return GetInt32Value("RECEIPTS", 0);
            }
        }

        public bool HasReceipts
        {
            get
            {
                // Only the presence of the key matters. Receipts returns 0 when the key is absent.
                return parsedString.ContainsKey("RECEIPTS");
            }
        }

        /// <summary>
        /// true, wenn eine Unterschrift benoetigt wird
        /// </summary>
        public bool NeedsSignature
        {
            get
            {
                // A signature is needed only when SIGNED is present and not 1. An absent key means
                // no signature was requested.
                return parsedString.ContainsKey("SIGNED") && !IsSigned;
            }
        }

        public bool IsSigned
        {
            get
            {
                return GetInt32Value("SIGNED", 0) == 1;
            }
        }

        /// <summary>
        /// Gets the provider id.
        /// </summary>
        /// <value>The provider id.</value>
        public string ProviderId
        {
            get
            {
                return GetStrValue("PROVIDER", string.Empty);
            }
        }

        /// <summary>
        /// true, wenn kein Ergebniscode uebergeben wurde
        /// </summary>
        public bool IsAsynchronous
        {
            get
            {
                // An absent or empty RC marks the response as asynchronous. ResultCode then reads
                // 0.
                return string.IsNullOrEmpty(GetStrValue("RC", string.Empty));
            }
        }

        /// <summary>
        /// Gets the message for the result code.
        /// </summary>
        /// <value>The result code message.</value>
        public virtual string ResultCodeMessage
        {
            get
            {
                return GetStrValue("RCMESS", string.Empty);
            }
        }

        public virtual bool Succeeded
        {
            get
            {
                // Only result code 1 counts as success. Subclasses may override this.
                return ResultCode == 1;
            }
        }

        /// <summary>
        /// Erstellt eine neue Liste von Strings aus allen Think-In-Zeilen, beginnend mit der Angegeben
        /// </summary>
        /// <param name="Prefix">Praefix</param>
        /// <returns>Zeilen</returns>
        public List<string> CreateLines(String Prefix)
        {
            List<string> Lines = new List<string>();

            // Reads the keys Prefix00 to Prefix98. Unlike JournalLines, only null results are
            // dropped, and empty values stay as blank lines.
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

        public List<string> FooterLinesRaw
        {
            get
            {
                // Footers list the FOOTERPRINT lines first, then the FOOTERRECPRT lines.
                List<string> footerLines = this.CreateLines("FOOTERPRINT");
                footerLines = footerLines.Concat(this.CreateLines("FOOTERRECPRT")).ToList();

                return footerLines;
            }
        }

        /// <summary>
        /// Receipt HeaderLines. Which is displayed on the top of receipt
        /// </summary>
        public List<string> HeaderLinesRaw
        {
            get
            {
                // Headers list the HEADERPRINT lines first, then the HEADERRECPRT lines.
                List<string> headerLines = this.CreateLines("HEADERPRINT");
                headerLines = headerLines.Concat(this.CreateLines("HEADERRECPRT")).ToList();

                return headerLines;
            }
        }

        /// <summary>
        /// Receiptlines
        /// </summary>
        public List<string> LinesRaw
        {
            get
            {
                // Here the order is reversed compared with header and footer: RECPRT lines come
                // before PRINT lines.
                List<string> lines = this.CreateLines("RECPRT");
                lines = lines.Concat(this.CreateLines("PRINT")).ToList();

                return lines;
            }
        }

        /// <summary>
        /// Erstellt eine neue Quittungszeile aus dem Think-In-Eintrag
        /// </summary>
        /// <param name="rawLine"></param>
        /// <returns>Quittungs-/Bonzeile</returns>
        public ReceiptLine CreatePrintLine(string rawLine)
        {
            // Checks run in order: barcode with type, barcode, image, form feed, then plain text.
            // A line matching an earlier pattern never reaches the later ones.
            ReceiptLine Item = new ReceiptLine(rawLine);

            if (Regex.IsMatch(rawLine, @"\[B(?<barcodetype>(\[.+\])):(?<barcodeno>(.+))\]"))
            {
                Match m = Regex.Match(rawLine, @"\[B?(\[(?<barcodetype>(.+))\]):(?<barcodeno>(.+))\]");
            }
            else if (Regex.IsMatch(rawLine, @"\[B:(?<barcodeno>(.+))\]"))
            {
                Match m = Regex.Match(rawLine, @"\[B:(?<barcodeno>(.+))\]");
            }
            else if (Regex.IsMatch(rawLine, @"\[I:.+\]", RegexOptions.None))
            {
                string path = Regex.Match(rawLine, @"\[I:(.+)\]", RegexOptions.None).Groups[1].Value;
            }
            else if (Regex.IsMatch(rawLine, @"\[FF\]", RegexOptions.None))
                Item = new ReceiptLine(string.Empty);
            else ///Ignore all rawLine,No BARCODE,ONLY TEXT!!! Conactenate with [_X:ID]Text1 [ma]Text2
            {
                // Text after the first ']' that is not followed by '[' replaces the line. For
                // example, "[_X:ID]Text1" becomes "Text1". A line without such a ']' keeps its raw
                // text.
                Item = new ReceiptLine(rawLine);
                if (Regex.IsMatch(rawLine, @"](?<text>([^\[].*)$)"))
                    Item = new ReceiptLine(Regex.Match(rawLine, @"](?<text>([^\[].*)$)").Groups["text"].Value);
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
        /// Gets the header lines.
        /// </summary>
        /// <value>The header lines.</value>
        public List<ReceiptLine> HeaderLines
        {
            get
            {
                // Each raw line becomes a ReceiptLine. Null results are filtered out before the
                // list is returned.
                return this.HeaderLinesRaw.Select(this.CreatePrintLine).Where(printLine => printLine != null).ToList();
            }
        }

        /// <summary>
        /// Gets the footer lines.
        /// </summary>
        /// <value>The footer lines.</value>
        public List<ReceiptLine> FooterLines
        {
            get
            {
                return this.FooterLinesRaw.Select(this.CreatePrintLine).Where(printLine => printLine != null).ToList();
            }
        }

        /// <summary>
        /// List of like receipt lines, which have to be shown.
        /// </summary>
        /// <value>The lines.</value>
        public List<ReceiptLine> Lines
        {
            get
            {
                return this.LinesRaw.Select(this.CreatePrintLine).Where(printLine => printLine != null).ToList();
            }
        }

        /// <summary>
        /// Gets the sequence no.
        /// </summary>
        /// <value>The sequence no.</value>
        public Int32 SeqNo
        {
            get
            {
                return GetInt32Value("SEQNO", 0);
            }
        }
        // Needs collective delivery note
        public bool NeedsCollectiveDeliveryNote
        {
            get
            {
                // Any nonzero COLDEVNOTE means a collective delivery note is needed.
                // HasCollectiveDeliveryNoteInfo checks only that the key exists.
                return GetInt32Value("COLDEVNOTE", 0) != 0;
            }
        }

        // Has collective delivery note information 
        public bool HasCollectiveDeliveryNoteInfo
        {
            get
            {
                return parsedString.ContainsKey("COLDEVNOTE");
            }
        }

        // Enables/Disables Printing of the bottom border
        public bool HasBottomBorder { get { return parsedString.ContainsKey("BOTTOMBORDER"); } }
        /// <summary>
        /// Returns 0 when BOTTOMBORDER is absent. HasBottomBorder tells an absent key apart from an
        /// explicit 0.
        /// </summary>
        public short BottomBorder { get { return GetIntValue("BOTTOMBORDER", 0); } }
        #endregion
    }
}
