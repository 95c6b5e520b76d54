/*
 * Checks that bar codes sent by a Python scanner stub reach the POS server through the redirector,
 * trimmed and in the order they were sent. The stub reports its port and a preload library on its
 * first two output lines. The port goes into the scanner config, and the library goes into the
 * redirector's LD_PRELOAD.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class ScannerTests
    {
        /// <summary>
        /// Serial settings are 9600 baud, 8 data bits, no parity, one stop bit and RTS on; the port
        /// is inserted as the stub reports it.
        /// </summary>
        public static string Config(string port) => "<config><scanner><name>Test</name><port>" + port +
            "</port><parity>None</parity><databits>8</databits><stopbits>One</stopbits><baudrate>9600</baudrate><rtsenabled>true</rtsenabled></scanner></config>";

        [Fact]
        public void ScannedCodesGoToThePOSServerTrimmedAndInOrder()
        {
            // The stub is found four directory levels above the test assembly's folder.
            string script = Path.Combine(Path.GetDirectoryName(RedirectorHarness.Exe(typeof(ScannerTests))), "../../../../stubs/Scanner/scanner.py");
            var scanner = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            try
            {
                // The stub prints the port line first and the LD_PRELOAD line second. Each
                // Substring removes the prefix.
                string port = scanner.StandardOutput.ReadLine().Substring("port ".Length);
                string preload = scanner.StandardOutput.ReadLine().Substring("LD_PRELOAD=".Length);
                using (var pos = new RedirectorHarness("PDF", Config(port), preload))
                {
                    // No codes are typed until the POS server has received a message announcing
                    // input capability.
                    pos.Expect("<caps>input</caps>");
                    scanner.StandardInput.WriteLine("4006381333931");
                    // The surrounding spaces must be gone on arrival, so "  0815 " must reach the
                    // server as 0815.
                    scanner.StandardInput.WriteLine("  0815 ");
                    scanner.StandardInput.Flush();
                    // Each Expect consumes one scanned message, so these two asserts also check
                    // the order.
                    Assert.Contains("<barcode><![CDATA[4006381333931]]></barcode>", pos.Expect("<type>scanned</type>"));
                    Assert.Contains("<barcode><![CDATA[0815]]></barcode>", pos.Expect("<type>scanned</type>"));
                }
            }
            finally { scanner.Kill(); }
        }
    }
}
