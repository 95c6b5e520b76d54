/*
 * Maps between the numeric device type ids, the DeviceType enum and the upper-case names used as
 * text. Both Set overloads fall back to Unknown for anything they don't recognise, while
 * DeviceTypeToString falls back to "POS".
 */
using System;

namespace GlobalBasics
{
    public class DeviceTypeID
    {
        /// <summary>
        /// DeviceType definition.
        /// </summary>
        public enum DeviceType
        {
            PeripherieServer = 1,
            POS = 2,
            Redirector = 3,
            OTASServer = 99,
            Unknown = 0,
            LocalTCP = 4, // the local device that the POS redirector is
            /// <summary>
            /// Alias with the same value 0 as Unknown, so the two compare equal.
            /// </summary>
            UNDEFINED = Unknown
        }

        /// <summary>
        /// Only values declared in the enum are accepted. For example, 99 gives OTASServer, while 5
        /// gives Unknown.
        /// </summary>
        public static DeviceType Set(int deviceTypeID)
        {
            DeviceType result = DeviceType.Unknown;

            if (Enum.IsDefined(typeof(DeviceType), deviceTypeID))
                result = (DeviceType)deviceTypeID;

            return result;
        }

        /// <summary>
        /// Case-insensitive because the input is upper-cased first; a null argument throws. Note
        /// that "POSREDIRECT" maps to PeripherieServer.
        /// </summary>
        public static DeviceType Set(string deviceType)
        {
            DeviceType result = DeviceType.Unknown;

            switch (deviceType.ToUpper())
            {
                case "POSREDIRECT":
                    result = DeviceType.PeripherieServer;
                    break;
                case "POS":
                    result = DeviceType.POS;
                    break;
                case "REDIRECTOR":
                    result = DeviceType.Redirector;
                    break;
                case "SERVER":
                    result = DeviceType.OTASServer;
                    break;
                case "LOCALDEVICE":
                    result = DeviceType.LocalTCP;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Unknown and any undeclared value return "POS", so converting Unknown to text and back
        /// yields POS rather than Unknown.
        /// </summary>
        public static string DeviceTypeToString(DeviceType deviceType)
        {
            string result = "POS";
            switch (deviceType)
            {
                case DeviceType.PeripherieServer:
                    result = "POSREDIRECT";
                    break;
                case DeviceType.POS:
                    result = "POS";
                    break;
                case DeviceType.Redirector:
                    result = "REDIRECTOR";
                    break;
                case DeviceType.OTASServer:
                    result = "SERVER";
                    break;
                case DeviceType.LocalTCP:
                    result = "LOCALDEVICE";
                    break;
            }

            return result;
        }
    }
}
