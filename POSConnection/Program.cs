using System;
using System.Threading;
using GlobalBasics;
using HelperBasics.Logger;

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
            // Protokoll nach config.xml (/config/log), sonst die Vorgaben des Loggers
            if (Config.Log?.Path != null)
            {
                OTLogger.Path = Config.Log.Path;
                OTLogger.MaxFiles = Config.Log.MaxFiles;
            }
            CloudWebsocketClient client = new CloudWebsocketClient();
            client.Connect();
            // ReadLine returns null when standard input is redirected or closed. Without a console
            // the process then keeps the connection until it is killed, instead of disconnecting
            // at once.
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            client.Disconnect();
        }
    }
}
