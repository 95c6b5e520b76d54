/*
 * Drives an HIDserver and HIDclient against each other over loopback TCP, with fake devices
 * running in-process, and checks what the client stubs report, the server's SYSCMD dumps, macros,
 * raw protocol frames, device locking and a mapped config file. Each fake device records the label
 * and TimeoutInfo it is handed and returns whatever its Answer field holds, so a test steers
 * device results by setting fields before a request. Serve fixes the setup order: register
 * devices, start the server, assign stubs, then initialize the client. The assembly-wide
 * CollectionBehavior makes the tests run one at a time, and each test shuts its server down in
 * finally.
 */
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using HID;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class HIDTests
    {
        // the device side, as a device's manufacturer writes it: types a fixed text, clicks YES
        class TypingTextInput : HIDdevTEXTINPUT.Server
        {
            /// <summary>
            /// Starts signalled, so GetText passes straight through; a test that calls Reset holds
            /// the device inside GetText until Set, which is how the locking test keeps the device
            /// busy.
            /// </summary>
            public ManualResetEvent Release = new ManualResetEvent(true);
            public string Label;
            public TimeoutInfo Timeout;
            public int Answer;
            public TypingTextInput(string id) : base(id) { }
            /// <summary>
            /// Waits for Release before recording anything, then always hands back the text 12.50
            /// and returns Answer; Answer stays 0 unless a test sets it, and with 0 the client stub
            /// reports OK.
            /// </summary>
            public override int GetText(ref string text, string label, TimeoutInfo ti) { Release.WaitOne(); Label = label; Timeout = ti; text = "12.50"; return Answer; }
            public override void SetImage(System.Drawing.Bitmap bitmap) { }
        }

        /// <summary>
        /// Shows nothing: it counts calls in Shown, keeps the last TimeoutInfo, always reports the
        /// YES button and returns Answer as the device result.
        /// </summary>
        class ClickingMsgBox : HIDdevMSGBOX.Server
        {
            public TimeoutInfo Timeout;
            public int Shown, Answer;
            public ClickingMsgBox(string id) : base(id) { }
            public override int MsgBox(ref HIDdevMSGBOX.BUTTONCLICKED clicked, HIDdevMSGBOX.TYPE type, string text, HIDdevMSGBOX.BUTTONSCOMBINATION buttons, HIDdevMSGBOX.COLOR color, TimeoutInfo ti)
            {
                Timeout = ti; Shown++; clicked = HIDdevMSGBOX.BUTTONCLICKED.YES; return Answer;
            }
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused loopback port; the listener is stopped at
        /// once so the HID server can bind that same number.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            return port;
        }

        /// <summary>an HID server with the devices on a free port, and the client with its stubs connected to it</summary>
        static HIDserver Serve(HIDserver.DeviceProcessor[] devices, HIDclient client, params HIDclient.DeviceStub[] stubs)
        {
            int port = FreePort();
            var server = new HIDserver("TESTSERVER", port);
            // Devices are registered before Start, and Start must return 0, or the test fails here
            // before any client connects.
            foreach (var device in devices) server.RegisterDeviceProcessorInstance(device);
            Assert.Equal(0, server.Start());
            foreach (var stub in stubs) client.AssignDeviceStub(stub);
            Assert.Equal(0, client.Initialize("127.0.0.1", port));
            return server;
        }

        [Fact]
        public void ClientGetsTextButtonDevicesAndMacroFromServer()
        {
            var input = new TypingTextInput("A");
            var box = new ClickingMsgBox("A");
            var client = new HIDclient("tester");
            var textClient = new HIDdevTEXTINPUT.Client("A");
            var boxClient = new HIDdevMSGBOX.Client("A");
            // No device with id B is registered, so this stub only serves to see the server refuse
            // the device selection.
            var missing = new HIDdevTEXTINPUT.Client("B");
            var server = Serve(new HIDserver.DeviceProcessor[] { input, box }, client, textClient, boxClient, missing);
            try
            {
                Assert.Equal("TESTSERVER", client.SERVERNAME);

                string text = "";
                // With Answer 0 the request returns OK, and the text and the label both pass
                // through unchanged.
                Assert.Equal(HIDclient.DeviceStub.REQUESTRESULT.OK, textClient.GetText(ref text, 5000, "", "Trinkgeld", TIMEOUTTYPE.HARD));
                Assert.Equal("12.50", text);
                Assert.Equal("Trinkgeld", input.Label);

                var clicked = HIDdevMSGBOX.BUTTONCLICKED.UNDEFINIED;
                Assert.Equal(HIDclient.DeviceStub.REQUESTRESULT.OK, boxClient.MsgBox(ref clicked, HIDdevMSGBOX.TYPE.QUESTION, 5000, "Trinkgeld?", HIDdevMSGBOX.BUTTONSCOMBINATION.YESNO, HIDdevMSGBOX.COLOR.WHITE, TIMEOUTTYPE.SOFT));
                Assert.Equal(HIDdevMSGBOX.BUTTONCLICKED.YES, clicked);
                // A SOFT request reaches the device as a TimeoutInfo of type SOFTTIMEOUT.
                Assert.Equal(TIMEOUTTYPE.SOFTTIMEOUT, box.Timeout.type);

                Assert.Equal(HIDclient.DeviceStub.REQUESTRESULT.ERROR_DEVICESELECTION, missing.GetText(ref text, 5000, "", "", TIMEOUTTYPE.NOTIMEOUT));

                string list = "";
                // GETDEVICEINSTANCELIST answers with a text dump naming each registered request
                // type, so it is checked only by substring.
                Assert.Equal(0, client.SendReceive("<HID><SYSCMD cmd='GETDEVICEINSTANCELIST'/></HID>", ref list, 5000));
                Assert.Contains("<REQUESTNAME>TEXTINPUT</REQUESTNAME>", list);
                Assert.Contains("<REQUESTNAME>MSGBOX</REQUESTNAME>", list);
                Assert.Contains("tester", list); // the dump names the client's connection
                // PINGDEVICE with REQUESTNAME MSGBOX answers for that request type only, so
                // TEXTINPUT must not appear in the reused list string.
                Assert.Equal(0, client.SendReceive("<HID><SYSCMD cmd='PINGDEVICE' REQUESTNAME='MSGBOX'/></HID>", ref list, 5000));
                Assert.Contains("MSGBOX", list);
                Assert.DoesNotContain("TEXTINPUT", list);

                // Append refuses a second entry under key 1, so the macro holds two MsgBox
                // requests; with the earlier direct call, Shown ends at 1 + 2 = 3 once Execute
                // returns 0.
                var macro = new Macro();
                Assert.True(macro.Append("1", boxClient.MsgBox_ConstructRequestXML(HIDdevMSGBOX.TYPE.INFORMATION, 0, "eins", HIDdevMSGBOX.BUTTONSCOMBINATION.OK, HIDdevMSGBOX.COLOR.WHITE, TIMEOUTTYPE.NOTIMEOUT)));
                Assert.False(macro.Append("1", "<MSGBOX/>"));
                Assert.True(macro.Append("2", boxClient.MsgBox_ConstructRequestXML(HIDdevMSGBOX.TYPE.INFORMATION, 0, "zwei", HIDdevMSGBOX.BUTTONSCOMBINATION.OK, HIDdevMSGBOX.COLOR.WHITE, TIMEOUTTYPE.HARD)));
                Assert.Equal(0, macro.Execute(client));
                Assert.Equal(3, box.Shown);
                // The server shutdown sits in finally, so it runs even when an assert throws.
                client.Shutdown();
            }
            finally { server.Shutdown(); }
        }

        [Fact]
        public void DevicesTimeoutAndCancelReachTheClient()
        {
            var input = new TypingTextInput("A");
            var box = new ClickingMsgBox("A");
            var client = new HIDclient("tester");
            var textClient = new HIDdevTEXTINPUT.Client("A");
            var boxClient = new HIDdevMSGBOX.Client("A");
            var server = Serve(new HIDserver.DeviceProcessor[] { input, box }, client, textClient, boxClient);
            try
            {
                string text = "";
                var clicked = HIDdevMSGBOX.BUTTONCLICKED.UNDEFINIED;
                // the device answers -1 for a timeout, -2 for a cancel
                foreach (var answer in new[] { (-1, HIDclient.DeviceStub.REQUESTRESULT.REQUESTTIMEOUT), (-2, HIDclient.DeviceStub.REQUESTRESULT.CANCELBYUSER) })
                {
                    // Each round gives both devices the same Answer, so both stubs must map it to
                    // the same REQUESTRESULT.
                    input.Answer = box.Answer = answer.Item1;
                    Assert.Equal(answer.Item2, textClient.GetText(ref text, 3000, "", "Trinkgeld", TIMEOUTTYPE.HARD));
                    Assert.Equal(answer.Item2, boxClient.MsgBox(ref clicked, HIDdevMSGBOX.TYPE.QUESTION, 4000, "Trinkgeld?", HIDdevMSGBOX.BUTTONSCOMBINATION.YESNO, HIDdevMSGBOX.COLOR.WHITE, TIMEOUTTYPE.SOFT));
                }
                // Checked after the loop, these hold the second round's TimeoutInfo: 3000 ms HARD
                // arrives as HARDTIMEOUT and 4000 ms SOFT arrives as SOFTTIMEOUT, with the ms
                // value unchanged.
                Assert.Equal((3000, TIMEOUTTYPE.HARDTIMEOUT), (input.Timeout.ms, input.Timeout.type));
                Assert.Equal((4000, TIMEOUTTYPE.SOFTTIMEOUT), (box.Timeout.ms, box.Timeout.type));
                client.Shutdown();
            }
            finally { server.Shutdown(); }
        }

        [Fact]
        public void CommentedEmptyAndCutOffRequestsLeaveTheServerServing()
        {
            var box = new ClickingMsgBox("A");
            var client = new HIDclient("tester");
            var boxClient = new HIDdevMSGBOX.Client("A");
            var server = Serve(new HIDserver.DeviceProcessor[] { box }, client, boxClient);
            try
            {
                string answer = "";
                // An XML comment before the MSGBOX request inside REQ must not stop the server
                // from running it; the reply carries brief='OK', and the device is shown once.
                Assert.Equal(0, client.SendReceive("<HID><REQ><!-- Trinkgeld -->" + boxClient.MsgBox_ConstructRequestXML(HIDdevMSGBOX.TYPE.QUESTION, 0, "Trinkgeld?",
                    HIDdevMSGBOX.BUTTONSCOMBINATION.YESNO, HIDdevMSGBOX.COLOR.WHITE, TIMEOUTTYPE.NOTIMEOUT) + "</REQ></HID>", ref answer, 5000));
                Assert.Contains("brief='OK'", answer);
                Assert.Equal(1, box.Shown);

                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    socket.Connect("127.0.0.1", server.ServerPort);
                    // A second, raw connection bypasses HIDclient: a frame with an empty message
                    // text gets a reply containing Malformed xml, and the server keeps running.
                    var empty = new HIDsys.HIDprotocol(1, System.Guid.NewGuid(), "");
                    Assert.Equal(0, HIDsys.ProtoSend(socket, ref empty));
                    var reply = new HIDsys.HIDprotocol();
                    Assert.Equal(0, HIDsys.ProtoRecv(socket, ref reply, 5000));
                    Assert.Contains("Malformed xml", reply.msgtext);
                    socket.Send(empty.msgbuf, 0, 20, SocketFlags.None); // half a header, then the client is gone
                }
                // Polls DumpStatus for up to 50 × 100 ms = 5 s until the server counts only the
                // HIDclient's connection, which shows the raw socket's connection was dropped
                // after its cut-off frame.
                for (int i = 0; i < 50 && !server.DumpStatus().Contains(" 1 Connections."); i++) Thread.Sleep(100);
                Assert.Contains(" 1 Connections.", server.DumpStatus());
                client.Shutdown();
            }
            finally { server.Shutdown(); }
        }

        [Fact]
        public void BusyDeviceIsLockedForAnotherClient()
        {
            int port = FreePort();
            var server = new HIDserver("TESTSERVER", port);
            var input = new TypingTextInput("A");
            server.RegisterDeviceProcessorInstance(input);
            Assert.Equal(0, server.Start());
            try
            {
                // Release is reset so the first client's GetText stays inside the device, and the
                // device stays locked for that client.
                input.Release.Reset();
                var first = new HIDclient("first"); var firstText = new HIDdevTEXTINPUT.Client("A");
                var second = new HIDclient("second"); var secondText = new HIDdevTEXTINPUT.Client("A");
                first.AssignDeviceStub(firstText); second.AssignDeviceStub(secondText);
                Assert.Equal(0, first.Initialize("127.0.0.1", port));
                Assert.Equal(0, second.Initialize("127.0.0.1", port));
                string t1 = "", t2 = "";
                // GetText blocks while Release is reset, so the first request runs on its own
                // thread, and the test polls IsLocked until the server has handed the device to
                // that request.
                var waiting = new Thread(() => firstText.GetText(ref t1, 10000, "", "", TIMEOUTTYPE.NOTIMEOUT));
                waiting.Start();
                while (!input.IsLocked()) Thread.Sleep(20);
                Assert.Contains("Locked for:", server.DumpStatus());
                // While the first request holds the device, the second client's request for the
                // same id A is refused with ERROR_LOCKING instead of waiting.
                Assert.Equal(HIDclient.DeviceStub.REQUESTRESULT.ERROR_LOCKING, secondText.GetText(ref t2, 5000, "", "", TIMEOUTTYPE.NOTIMEOUT));
                // Setting Release lets the first request finish with 12.50, after which the lock
                // is gone; finally sets Release again so that a failed assert does not leave the
                // device thread blocked before Shutdown.
                input.Release.Set();
                waiting.Join();
                Assert.Equal("12.50", t1);
                Assert.False(input.IsLocked());
            }
            finally { input.Release.Set(); server.Shutdown(); }
        }

        [Fact]
        public void HostListIsReadFromApplicationConfig()
        {
            // Writes a throwaway config file that declares the hid section by the type
            // HID.HIDConfigurationSection in assembly HID, with two host entries and Signpad only
            // on the first.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, @"<?xml version='1.0'?>
<configuration>
  <configSections><section name='hid' type='HID.HIDConfigurationSection, HID'/></configSections>
  <hid><hosts>
    <add Tid='T1' Host='127.0.0.1' Port='8001' Signpad='yes'/>
    <add Tid='T2' Host='kasse2' Port='8002'/>
  </hosts></hid>
</configuration>");
            // OpenMappedExeConfiguration reads that file instead of the test host's own config;
            // Hosts keeps file order, so T1 is hosts[0], and Port comes back as an int.
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
            var hosts = ((HIDConfigurationSection)config.GetSection("hid")).Hosts.Cast<HIDHostElement>().ToList();
            Assert.Equal(new[] { "T1", "T2" }, hosts.Select(h => h.Tid));
            Assert.Equal(8001, hosts[0].Port);
            Assert.Equal("yes", hosts[0].Signpad);
            Assert.Equal("kasse2", hosts[1].Host);
        }
    }
}
