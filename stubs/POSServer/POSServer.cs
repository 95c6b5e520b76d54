// Stand-in for the cloud POS server: a plain websocket server on 127.0.0.1 for the redirector's device socket.
// It prints each message it receives on one line ("received: ..."), sends the devices each message file whose path
// is typed on its input, and answers an inputrequest or showmessagebox with an input message carrying the next line typed.
using System;
using System.IO;
using System.Security;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace POSServer
{
    public class Device : WebSocketBehavior
    {
        public static volatile bool Prompted;

        protected override void OnMessage(MessageEventArgs e)
        {
            Console.WriteLine("received: " + e.Data.Replace("\r", "").Replace("\n", ""));
            if (e.Data.Contains("<type>inputrequest</type>") || e.Data.Contains("<type>showmessagebox</type>"))
            {
                Prompted = true;
                Console.WriteLine("prompt: type the answer");
            }
        }
    }

    public static class Program
    {
        // POSServer.exe [ws://127.0.0.1:9000] [/DEVICE]
        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "ws://127.0.0.1:9000";
            string path = args.Length > 1 ? args[1] : "/DEVICE";
            var server = new WebSocketServer(url);
            server.AddWebSocketService<Device>(path);
            server.Start();
            Console.WriteLine("listening on " + url + path);

            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                if (File.Exists(line))
                {
                    server.WebSocketServices[path].Sessions.Broadcast(File.ReadAllText(line));
                    Console.WriteLine("sent: " + line);
                }
                else if (Device.Prompted)
                {
                    Device.Prompted = false;
                    server.WebSocketServices[path].Sessions.Broadcast("<message><header><id>pos</id><type>input</type><device>pos</device></header><data><value>" + SecurityElement.Escape(line) + "</value></data></message>");
                    Console.WriteLine("sent: input " + line);
                }
            }
            server.Stop();
        }
    }
}
