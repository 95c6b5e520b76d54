/*
 * Reads barcodes from a serial scanner set up from an XML file and raises BarcodeScanned once per
 * completed line. Set takes the first predefined scanner's line settings and the port name from
 * the same file, opens the port and, only if that works, starts a background thread running read.
 * If opening fails it logs and returns, so no thread runs and no event fires. read collects
 * characters until CR or LF and hands the collected text to the event, until the port closes or a
 * read throws.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.XPath;
using GlobalBasics;
using HelperBasics.Logger;
using POSRedirectorConfiguration.Classes;

namespace BarcodeReader
{
    /// <summary>
    /// Serieller Barcodescanner: liest die Codes zeilenweise und meldet jeden mit BarcodeScanned
    /// </summary>
    public class BarcodeReader
    {
        public class DataReceivedEventArgs : EventArgs
        {
            public string BarcodeNo { get; set; }
        }

        public event EventHandler<DataReceivedEventArgs> BarcodeScanned;

        private SerialPort port;

        /// <summary>
        /// Scanner aus der Datei (configScanner.xml: /config/scanner mit port) einrichten und öffnen
        /// </summary>
        public void Set(string fileName)
        {
            // First throws when the file defines no scanner, and this happens outside the try, so
            // the exception leaves Set.
            BarcodeScannerPreDefined scanner = BarcodeScannerPreDefined.Load(fileName).First();
            string portName = XMLHelper.getAsString(new XPathDocument(fileName).CreateNavigator(), "/config/scanner/port", null);

            // Baud rate and data bits go through int.Parse. Parity and stop bits are matched by
            // enum name, ignoring case, so "none" becomes Parity.None. A bad value throws here,
            // before the port exists.
            port = new SerialPort(portName, int.Parse(scanner.BaudRate), (Parity)Enum.Parse(typeof(Parity), scanner.Parity, true),
                int.Parse(scanner.DataBits), (StopBits)Enum.Parse(typeof(StopBits), scanner.StopBits, true));
            // RTS is switched on only for "true" in any case or for "1"; any other text leaves it
            // off.
            port.RtsEnable = scanner.RTSEnabled.ToLower() == "true" || scanner.RTSEnabled == "1";
            try
            {
                port.Open();
            }
            catch (Exception ex)
            {
                // ohne Scanner weiterlaufen
                OTLogger.Debug("Scanner " + portName + ": " + ex.Message);
                // Returning here skips the reader thread, so BarcodeScanned is never raised for
                // this object.
                return;
            }
            OTLogger.Debug("Scanner " + scanner.Name + " an " + portName);

            // Mono löst DataReceived nicht aus: eigener Lese-Thread
            new Thread(read) { IsBackground = true }.Start();
        }

        private void read()
        {
            StringBuilder code = new StringBuilder();
            try
            {
                while (port.IsOpen)
                {
                    // ReadChar blocks until a character arrives, which keeps this loop from
                    // spinning.
                    char c = (char)port.ReadChar();
                    // For "123\r\n", the '\r' reports "123" and the '\n' finds the buffer empty,
                    // so CRLF, lone CR and blank lines give no empty codes.
                    if (c != '\r' && c != '\n')
                    {
                        code.Append(c);
                    }
                    else if (code.Length > 0)
                    {
                        // Handlers run on the reader thread, not on the thread that called Set.
                        BarcodeScanned?.Invoke(this, new DataReceivedEventArgs { BarcodeNo = code.ToString() });
                        code.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the thread; only another call to Set starts reading again.
                OTLogger.Debug("Scanner: " + ex.Message);
            }
        }
    }
}
