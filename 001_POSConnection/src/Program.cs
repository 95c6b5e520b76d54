using System;
using System.Threading;

namespace POSConnection
{
    public static class Program
    {
        /// <summary>
        /// POS Redirector: verbindet sich mit dem POS-Server (config.xml im Arbeitsordner) und bedient ihn,
        /// bis Enter gedrückt wird; ohne Konsoleneingabe, bis er beendet wird.
        /// </summary>
        public static void Main()
        {
            CloudWebsocketClient client = new CloudWebsocketClient();
            client.Connect();
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            client.Disconnect();
        }
    }
}
