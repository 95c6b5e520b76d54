using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program as its users run it: mono POSRedirector.exe in a folder with config.xml, against the POS server stand-in.
    /// </summary>
    public class RedirectorHarness : IDisposable
    {
        /// <summary>
        /// Every process the harness starts uses this folder as its working directory, so each
        /// harness has its own config files.
        /// </summary>
        public readonly string Folder = GlobalBasicsTests.TempDir();
        /// <summary>
        /// The same port is used in the POS server's listen URL and in the redirector's device URL.
        /// </summary>
        public readonly int Port = HIDTests.FreePort();
        Process posServer, redirector, terminal;
        /// <summary>
        /// Filled from the POS server's output event and emptied by Expect.
        /// </summary>
        readonly BlockingCollection<string> received = new BlockingCollection<string>();

        /// <summary>
        /// scannerConfig, when given, becomes configScanner.xml; moreConfig is inserted as written
        /// inside the config element, so it must be XML elements.
        /// </summary>
        public RedirectorHarness(string printer = "PDF", string scannerConfig = null, string preload = null, string moreConfig = "")
        {
            File.WriteAllText(Path.Combine(Folder, "config.xml"), "<config><websocketclient><device>ws://127.0.0.1:" + Port +
                "/DEVICE/</device></websocketclient><localdeviceid>redirector-test</localdeviceid><printer>" + printer + "</printer>" + moreConfig + "</config>");
            if (scannerConfig != null) File.WriteAllText(Path.Combine(Folder, "configScanner.xml"), scannerConfig);
            StartPOSServer();
            redirector = Mono(Exe(typeof(POSConnection.CloudWebsocketClient)), "", true, preload);
            // The redirector's output is read and thrown away, so its redirected output pipe keeps
            // draining.
            redirector.OutputDataReceived += (s, e) => { };
            redirector.BeginOutputReadLine();
        }

        /// <summary>where the program lies (xunit runs a shadow copy of it)</summary>
        public static string Exe(Type type) => new Uri(type.Assembly.CodeBase).LocalPath;

        public Process Mono(string exe, string args, bool input, string preload = null)
        {
            // The exe path is quoted so that a path with spaces stays one argument.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            { UseShellExecute = false, RedirectStandardInput = input, RedirectStandardOutput = true, WorkingDirectory = Folder };
            // The dynamic linker loads the LD_PRELOAD library into the child before its other
            // libraries.
            if (preload != null) start.EnvironmentVariables["LD_PRELOAD"] = preload;
            return Process.Start(start);
        }

        public void StartPOSServer()
        {
            posServer = Mono(Exe(typeof(POSServer.Device)), "ws://127.0.0.1:" + Port + " /DEVICE", true);
            // A null Data value marks the end of the stream and is not queued.
            posServer.OutputDataReceived += (s, e) => { if (e.Data != null) received.Add(e.Data); };
            posServer.BeginOutputReadLine();
            // The redirector is started after this, so the server is already listening when it
            // connects.
            Expect("listening on");
        }

        /// <summary>the payment terminal stand-in on 127.0.0.1:5100</summary>
        public void StartTerminal(decimal limit = 100m, int promptTimeout = 20000)
        {
            // The invariant culture keeps "." as the decimal point; the defaults give the
            // arguments "100 20000".
            terminal = Mono(Exe(typeof(PaymentTerminal.Program)), limit.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + promptTimeout, false);
            // The terminal's output does not go into the queue, so its first line is read here
            // directly.
            Assert.StartsWith("payment terminal", terminal.StandardOutput.ReadLine());
        }

        public void StopTerminal()
        {
            terminal.Kill();
            terminal.WaitForExit();
        }

        public void StopPOSServer()
        {
            posServer.Kill();
            posServer.WaitForExit();
        }

        /// <summary>the next line of the POS server containing all the parts, skipping others</summary>
        public string Expect(params string[] parts)
        {
            // Each TryTake waits only for the time left, clamped at zero. At zero it returns only
            // a line that is already queued.
            var until = DateTime.Now.AddSeconds(40);
            while (received.TryTake(out string line, until - DateTime.Now > TimeSpan.Zero ? until - DateTime.Now : TimeSpan.Zero))
            {
                // A line must contain every part. Lines that don't match are consumed and lost to
                // later Expect calls.
                if (Array.TrueForAll(parts, line.Contains)) return line;
            }
            // Assert.Fail throws, so null is never returned.
            Assert.Fail("POS server got no message with " + string.Join(", ", parts));
            return null;
        }

        /// <summary>the POS server sends the message to the device</summary>
        public void Send(string message)
        {
            // A new file name for each message keeps one message from overwriting another. The
            // server receives the file's path, not the XML.
            string file = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(file, message);
            Type(file);
        }

        /// <summary>a line typed at the POS server</summary>
        public void Type(string line)
        {
            // The flush makes the line reach the server at once.
            posServer.StandardInput.WriteLine(line);
            posServer.StandardInput.Flush();
        }

        public void Dispose()
        {
            // terminal stays null unless StartTerminal ran, and processes may already have exited.
            // The empty catch lets the remaining processes still be stopped.
            foreach (var p in new[] { redirector, posServer, terminal })
                try { p.Kill(); p.WaitForExit(); } catch { }
        }
    }
}
