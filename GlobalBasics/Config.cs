/*
 * Loads the application settings from an XML file into static fields and exposes them as read-only
 * properties. The static constructor calls ReLoad the first time the class is touched, and ReLoad
 * can be called again later to re-read the file. Grouped settings such as mail, SMS, invoice,
 * websocket, debug and log are each parsed by a small class from the matching child node, and that
 * class falls back to its own defaults. SaveSSLConfig writes three of the values back to the same
 * file but leaves the in-memory fields unchanged until the next ReLoad.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Diagnostics;
using HelperBasics.Logger;

namespace GlobalBasics
{
    public static class Config
    {
        /// <summary>
        /// Path of the XML file read by ReLoad and written by SaveSSLConfig. This field initializer
        /// runs before the static constructor body, so the first ReLoad already sees this value.
        /// Changing it and then calling ReLoad reads a different file.
        /// </summary>
        public static string FileName = "config.xml";
        public static string FileNameScanner = "configScanner.xml";

        #region private members

        /// <summary>
        /// ReLoad never assigns this field, so ConnectionString returns the empty string unless
        /// other code sets it.
        /// </summary>
        private static string connectionString = "";
        private static string deviceLoginID = "";
        private static string localDeviceId = "";
        private static string wsConnectionRedirector = "";
        private static string wsConnectionDevice = "";
        private static string wsConnectionPOS = "";

        private static string proxyUrl = "";
        private static string proxyUsername = "";
        private static string proxyPassword = "";
        private static string url = "";
        public static string SSLURL = "";
        private static string officeUrl = "";
        /// <summary>
        /// Fixed value that no XML element overrides; ReLoad does not touch it.
        /// </summary>
        private static string cacheConnectionString = "Data Source=cache.sqlite;Version=3;";
        private static string printer = "";

        private static bool onScreenKeyboard;
        private static bool onMouseUse;
        private static string browser;

        private static decimal zoomLevel;
        private static int internetConnectionTest;

        private static ConfigWebSocket webSocket = null;
        /// <summary>
        /// Stays Undefined only while no config file has been loaded. Once ReLoad reads a file, the
        /// value is always Server or Redirector.
        /// </summary>
        private static ConfigServerType serverType = ConfigServerType.Undefined;
        /// <summary>
        /// These group objects stay null until ReLoad reads an existing file, so their properties
        /// return null when the file is missing.
        /// </summary>
        private static ConfigInvoiceWWW invoice = null;
        private static ConfigEmail mail = null;
        private static ConfigSMS sms = null;
        private static ConfigDebug debug = null;
        private static ConfigLog log = null;

        #endregion private members

        #region public getter
        /// <summary>
        /// Plain getters over the fields that ReLoad fills; they have no logic or fallback of their
        /// own.
        /// </summary>
        public static string Url
        {
            get
            {
                return url;
            }
        }
        public static string OfficeUrl
        {
            get
            {
                return officeUrl;
            }
        }
        public static string Printer
        {
            get
            {
                return printer;
            }
        }
        public static bool OnScreenKeyboard
        {
            get
            {
                return onScreenKeyboard;
            }
        }
        public static bool OnMouseUse
        {
            get
            {
                return onMouseUse;
            }
        }
        public static string Browser
        {
            get
            {
                return browser;
            }
        }
        public static decimal ZoomLevel
        {
            get
            {
                return zoomLevel;
            }
        }

        public static int InternetConnectionTest
        {
            get
            {
                return internetConnectionTest;
            }
        }
        #endregion public getter

        #region constructor

        /// <summary>
        /// Runs once, on the first access to any static member, so every getter reflects the file
        /// as it was at that moment.
        /// </summary>
        static Config()
        {
            ReLoad();
        }

        #endregion constructor

        /// <summary>
        /// Reads every setting from FileName, using the given default for each element that is
        /// absent. Exceptions are only logged. Fields assigned before the failing step keep their
        /// new values, and fields after it keep whatever they held before, so a partly broken file
        /// can leave a mix of old and new values.
        /// </summary>
        public static void ReLoad()
        {
            XPathNavigator xPathNavigator = null;
            try
            {
                xPathNavigator = File.Exists(FileName) ? new XPathDocument(FileName).CreateNavigator() : null;
                // A missing file returns at once, leaving every field at its initializer or
                // previously loaded value.
                if (xPathNavigator == null) return; // Cannot load xPathNavigator.
                wsConnectionRedirector = XMLHelper.getAsString(xPathNavigator, "/config/websocketclient/redirector", "wss://posserver.example:8081/REDIRECTOR/");
                wsConnectionDevice = XMLHelper.getAsString(xPathNavigator, "/config/websocketclient/device", "wss://posserver.example:8081/DEVICE/");
                wsConnectionPOS = XMLHelper.getAsString(xPathNavigator, "/config/websocketclient/pos", "wss://posserver.example:8081/POS/");
                deviceLoginID = XMLHelper.getAsString(xPathNavigator, "/config/deviceloginid", null);

                // When the lookup yields null, a fresh GUID is generated in memory only. ReLoad
                // does not write it back to the file, so each load without this element produces a
                // different id.
                string localDeviceid = XMLHelper.getAsString(xPathNavigator, "/config/localdeviceid", null);
                if (localDeviceid == null)
                {
                    localDeviceid = Guid.NewGuid().ToString();
                }
                localDeviceId = localDeviceid;

                url = XMLHelper.getAsString(xPathNavigator, "/config/url", "https://pos.example");
                officeUrl = XMLHelper.getAsString(xPathNavigator, "/config/officeurl", "https://office.example");
                printer = XMLHelper.getAsString(xPathNavigator, "/config/printer", null);

                // Case-insensitive match on "server". Any other text, including an absent element
                // (empty default), selects Redirector.
                serverType = XMLHelper.getAsString(xPathNavigator, "/config/servertype", string.Empty).ToLower() == "server" ? ConfigServerType.Server : ConfigServerType.Redirector;

                // SelectSingleNode returns null when the node is absent, and each group
                // constructor checks for that and keeps its built-in defaults.
                mail = new ConfigEmail(xPathNavigator.SelectSingleNode("/config/mail"));
                sms = new ConfigSMS(xPathNavigator.SelectSingleNode("/config/sms"));
                invoice = new ConfigInvoiceWWW(xPathNavigator.SelectSingleNode("/config/invoicewww"));
                webSocket = new ConfigWebSocket(xPathNavigator.SelectSingleNode("/config/websocket"));
                debug = new ConfigDebug(xPathNavigator.SelectSingleNode("/config/debug"));
                log = new ConfigLog(xPathNavigator.SelectSingleNode("/config/log"));
                proxyUrl = XMLHelper.getAsString(xPathNavigator, "/config/websocketclient/proxy/url", null);
                proxyUsername = XMLHelper.getAsString(xPathNavigator, "/config/websocketclient/proxy/username", null);
                proxyPassword = XMLHelper.getAsString(xPathNavigator, "/config/websocketclient/proxy/password", null);
                // The non-null defaults passed here are the values used when the element is
                // missing, and those results are then unwrapped with .Value.
                onScreenKeyboard = XMLHelper.getAsBoolean(xPathNavigator, "/config/onscreenkeyboard", false).Value;
                onMouseUse = XMLHelper.getAsBoolean(xPathNavigator, "/config/mouseuse", false).Value;
                browser = XMLHelper.getAsString(xPathNavigator, "/config/browser", "IE");
                zoomLevel = XMLHelper.getAsDecimal(xPathNavigator, "/config/zoomlevel", 0.0M).Value;
                internetConnectionTest = XMLHelper.getAsInt(xPathNavigator, "/config/internetcheck", 5).Value;
                SSLURL = XMLHelper.getAsString(xPathNavigator, "/config/SSLURL", null);
            }
            catch (Exception ex)
            {
                OTLogger.Debug(ex.ToString());
            }

        }

        /// <summary>
        /// Overwrites the url, websocketclient/pos and websocketclient/redirector values in
        /// FileName and saves the file. All three nodes must already exist, because a missing node
        /// makes SelectSingleNode return null and the SetValue call throws. Failures are written to
        /// debug output and rethrown. The static fields are not updated, so call ReLoad afterwards
        /// to see the new values.
        /// </summary>
        public static void SaveSSLConfig(string wsConnectionRedirector, string wsConnectionPOS, string url)
        {
            try
            {
                var config = new XmlDocument();
                config.Load(Config.FileName);
                XPathNavigator navigator = config.CreateNavigator();
                navigator.SelectSingleNode("/config/url").SetValue(url);
                navigator.SelectSingleNode("/config/websocketclient/pos").SetValue(wsConnectionPOS);
                navigator.SelectSingleNode("/config/websocketclient/redirector").SetValue(wsConnectionRedirector);
                config.Save(Config.FileName);
            } catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e);
                throw;
            }
        }

        #region public properties

        /// <summary>
        /// Group settings; each is null until a config file has been loaded successfully.
        /// </summary>
        public static ConfigInvoiceWWW Invoice
        {
            get
            {
                return Config.invoice;
            }
        }
        public static ConfigEmail Mail
        {
            get
            {
                return Config.mail;
            }
        }
        public static ConfigSMS SMS
        {
            get
            {
                return Config.sms;
            }
        }
        public static ConfigDebug Debug
        {
            get
            {
                return Config.debug;
            }
        }
        public static ConfigLog Log
        {
            get
            {
                return Config.log;
            }
        }
        public static string WebSocketConnectionDevice
        {
            get
            {
                return wsConnectionDevice;
            }
        }
        public static string WebSocketConnectionRedirector
        {
            get
            {
                return wsConnectionRedirector;
            }
        }
        public static string WebSocketConnectionPOS
        {
            get
            {
                return wsConnectionPOS;
            }
        }
        public static string ConnectionString
        {
            get
            {
                return Config.connectionString;
            }
        }
        public static string CacheConnectionString
        {
            get
            {
                return Config.cacheConnectionString;
            }
        }
        public static ConfigWebSocket WebSocket
        {
            get
            {
                return Config.webSocket;
            }
        }
        public static string DeviceLoginID
        {
            get
            {
                return Config.deviceLoginID;
            }
        }
        static public string LocalDeviceId
        {
            get
            {
                return Config.localDeviceId;
            }
        }

        static public ConfigServerType ServerType
        {
            get
            {
                return Config.serverType;
            }
        }
        /// <summary>
        /// Proxy values read from websocketclient/proxy; each is null when its element is absent.
        /// </summary>
        static public string ProxyUrl
        {
            get
            {
                return Config.proxyUrl;
            }
        }
        static public string ProxyUsername
        {
            get
            {
                return Config.proxyUsername;
            }
        }
        static public string ProxyPassword
        {
            get
            {
                return Config.proxyPassword;
            }
        }
        #endregion public properties
    }

    /// <summary>
    /// Settings for a websocket endpoint, read relative to the /config/websocket node. Missing
    /// child elements take the defaults passed in the constructor.
    /// </summary>
    public class ConfigWebSocket
    {
        private string ipAddress;
        private int port;
        private string path;
        private string pathRedirector;
        private bool ssl;

        #region public read only properties
        public string IPAddress { get { return this.ipAddress; } }
        public string Path { get { return this.path; } }
        public string PathRedirector { get { return this.pathRedirector; } }
        public int Port { get { return this.port; } }
        public bool SSL { get { return this.ssl; } }
        #endregion public read only properties

        public string Connection { get {
                if (!this.ssl)
                    return "ws://" + this.ipAddress + ":" + this.port.ToString() + "/" + this.path + "/";
                else
                    return "wss://" + this.ipAddress + ":" + this.port.ToString() + "/" + this.path + "/";
            } }

        public ConfigWebSocket(XPathNavigator xPathNav)
        {
            this.ipAddress = XMLHelper.getAsString(xPathNav, "ipaddress", "127.0.0.1");
            this.path = XMLHelper.getAsString(xPathNav, "path/pos", "");
            this.pathRedirector = XMLHelper.getAsString(xPathNav, "path/redirector", "POSREDIRECT");
            this.port = XMLHelper.getAsInt(xPathNav, "port", 19877).Value;
            this.ssl = XMLHelper.getAsBoolean(xPathNav, "ssl", false).Value;
        }
    }

    /// <summary>
    /// Holds the invoice URL. The field initializer is kept whenever the invoicewww node or its url
    /// child is absent.
    /// </summary>
    public class ConfigInvoiceWWW
    {
        /// <summary>
        /// Invoice from WWW
        /// Example:
        ///	    <invoicewww>
        ///         <url>http://invoice.example/?id=</url>
        ///    </invoicewww>
        /// </summary>
        private string url = "http://invoice.example/?id="; 

        public string Url { get { return this.url; } }

        public ConfigInvoiceWWW(XPathNavigator xPathNav)
        {
            if (xPathNav == null) return;

            this.url = XMLHelper.getAsString(xPathNav, "url", this.url);
        }
    }

    /// <summary>
    /// SMTP settings read from the mail node. Without that node, host and the credentials stay
    /// empty strings, the port stays 587 and TLS stays true.
    /// </summary>
    public class ConfigEmail
    {
        /// <summary>
        /// Mail Server Configuration
        /// Example: <mail>
        ///             <host>smtp.gmail.com</host>
        ///             <port>587</port>
        ///             <username>noreply@mail.example</username>
        ///             <password>YOUR_PASSWORD</password>
        ///             <from>noreply@mail.example</from>
        ///             <tls>true</tls>
        ///          </mail>
        /// </summary>
        private string host = "";
        private int port = 587;
        private bool tls = true;
        private string username = "";
        private string password = "";
        private string fromMail = "";

        #region public read only properties
        public string Host { get { return this.host; } }
        public int Port { get { return this.port; } }
        public bool TLS { get { return this.tls; } }
        public string Username { get { return this.username; } }
        public string Password { get { return this.password; } }
        public string FromMail { get { return this.fromMail; } }
        #endregion public read only properties

        public ConfigEmail(XPathNavigator xPathNav)
        {
            if (xPathNav == null) return;

            // Once the node exists, a missing host, username, password or from element yields null
            // rather than the empty-string initializer.
            this.host = XMLHelper.getAsString(xPathNav, "host", null);
            this.port = XMLHelper.getAsInt(xPathNav, "port", this.port).Value;
            this.username = XMLHelper.getAsString(xPathNav, "username", null);
            this.password = XMLHelper.getAsString(xPathNav, "password", null);
            this.fromMail = XMLHelper.getAsString(xPathNav, "from", null);
            // TLS is on only for the text "1" or "true" in any letter case. Any other value,
            // including a missing element, turns it off and overrides the true initializer.
            this.tls = XMLHelper.getAsString(xPathNav, "tls", String.Empty) == "1" || XMLHelper.getAsString(xPathNav, "tls", String.Empty).ToLower() == "true";
        }
    }

    /// <summary>
    /// SMS gateway settings read from the sms node. The url keeps its initializer when absent,
    /// while username and password become null.
    /// </summary>
    public class ConfigSMS
    {
        /// <summary>
        /// SMS Gateway Configuration
        /// Example:
        ///	    <sms>
        ///         <url></url>
        ///         <username></username>
        ///         <password></password>
        ///    </sms>
        /// </summary>
        private string url = "http://192.168.1.155:9090/sendsms?"; 
        private string username = null;
        private string password = null;

        public string Url { get { return this.url; } }
        public string Username { get { return this.username; } }
        public string Password { get { return this.password; } }

        public ConfigSMS(XPathNavigator xPathNav)
        {
            if (xPathNav == null) return;

            this.url = XMLHelper.getAsString(xPathNav, "url", this.url);
            this.username = XMLHelper.getAsString(xPathNav, "username", null);
            this.password = XMLHelper.getAsString(xPathNav, "password", null);
        }
    }

    /// <summary>
    /// Debug switches. Without a debug node both stay false, but with the node present a missing
    /// send or receive child defaults to true.
    /// </summary>
    public class ConfigDebug
    {
        /// <summary>
        /// Debug Configuration
        /// Example:
        ///	    <debug>
        ///         <send></send>
        ///         <receive></receive>
        ///    </debug>
        /// </summary>
        private bool send = false;
        private bool receive = false;

        public bool Send { get { return this.send; } }
        public bool Receive { get { return this.receive; } }

        public ConfigDebug(XPathNavigator xPathNav)
        {
            if (xPathNav == null) return;

            this.send = XMLHelper.getAsBoolean(xPathNav, "send", true).Value;
            this.receive = XMLHelper.getAsBoolean(xPathNav, "receive", true).Value;
            
        }
    }

    /// <summary>
    /// Log settings. Without a log node, path stays null and maxFiles stays 0; with the node
    /// present, the missing children default to "log" and 20.
    /// </summary>
    public class ConfigLog
    {
        private string path;
        private int maxFiles;

        public string Path { get { return this.path; } }
        public int MaxFiles { get { return this.maxFiles; } }

        public ConfigLog(XPathNavigator xPathNav)
        {
            if (xPathNav == null) return;

            this.path = XMLHelper.getAsString(xPathNav, "path", "log");
            this.maxFiles = XMLHelper.getAsInt(xPathNav, "maxfiles", 20).Value;
        }
    }
}
