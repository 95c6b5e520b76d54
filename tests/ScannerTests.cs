using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class ScannerTests
    {
        [Fact]
        public void ScannedCodesGoToThePOSServerTrimmedAndInOrder()
        {
            string script = Path.Combine(Path.GetDirectoryName(RedirectorHarness.Exe(typeof(ScannerTests))), "../../../../stubs/Scanner/scanner.py");
            var scanner = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            try
            {
                string port = scanner.StandardOutput.ReadLine().Substring("port ".Length);
                string preload = scanner.StandardOutput.ReadLine().Substring("LD_PRELOAD=".Length);
                string config = "<config><scanner><name>Test</name><port>" + port + "</port><parity>None</parity><databits>8</databits><stopbits>One</stopbits><baudrate>9600</baudrate><rtsenabled>true</rtsenabled></scanner></config>";
                using (var pos = new RedirectorHarness("PDF", config, preload))
                {
                    pos.Expect("<caps>input</caps>");
                    scanner.StandardInput.WriteLine("4006381333931");
                    scanner.StandardInput.WriteLine("  0815 ");
                    scanner.StandardInput.Flush();
                    Assert.Contains("<barcode><![CDATA[4006381333931]]></barcode>", pos.Expect("<type>scanned</type>"));
                    Assert.Contains("<barcode><![CDATA[0815]]></barcode>", pos.Expect("<type>scanned</type>"));
                }
            }
            finally { scanner.Kill(); }
        }
    }
}
