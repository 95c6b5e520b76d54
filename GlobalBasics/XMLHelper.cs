using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Xml.XPath;

namespace GlobalBasics
{
    /// <summary>
    /// Converts values to and from the text stored in XML: writes them as inner XML, and reads them
    /// back through XPath with a default for missing or empty nodes.
    /// </summary>
    public class XMLHelper
    {
        #region Convert to String

        /// <summary>
        /// Get C# Type as a string to write comments in XML Files
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string GetType(object Value)
        {
            Type TheType = null;

            if (Value != null)
            {
                TheType = Value.GetType();

                if (TheType == typeof (decimal)) return "decimal";
                else if (TheType == typeof (DateTime)) return "datetime";
                else if (TheType == typeof (int)) return "int";
                else if (TheType == typeof (bool)) return "bool";
                else if (TheType == typeof (string)) return "string";
                else if (TheType == typeof (Image) ||
                         TheType == typeof (Bitmap))
                    return "image";
                else return Value.GetType().ToString();
            }
            else return "null";
        }

        /// <summary>
        /// Writes the value as a XML readable string
        /// </summary>
        /// <param name="Value"></param>
        /// <returns>The value as an inner XML conform string</returns>
        public static string ToString(object Value)
        {
            Type valueType = null;
            if (Value != null)
            {
                valueType = Value.GetType();
                if (valueType == typeof (decimal)) return ToString(Convert.ToDecimal(Value));
                else if (valueType == typeof (DateTime)) return ToString(Convert.ToDateTime(Value));
                else if (valueType == typeof (int)) return ToString(Convert.ToInt32(Value));
                else if (valueType == typeof (bool)) return ToString(Convert.ToBoolean(Value));
                else if (valueType == typeof (string)) return ToString(Convert.ToString(Value));
                else if (valueType == typeof (Bitmap) || valueType == typeof (Image))
                {
                    // a bitmap made in memory has no encoder of its own: it is written as PNG
                    return ToString((Image) Value, ((Image) Value).RawFormat.Guid == ImageFormat.MemoryBmp.Guid ? ImageFormat.Png : ((Image) Value).RawFormat);
                }
                else return Convert.ToString(Value);
            }
            return "";
        }

        /// <summary>
        /// Save a Image to a string
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string ToString(Image Value, ImageFormat format)
        {
            using (var stream = new MemoryStream())
            {
                Value.Save(stream, format);

                byte[] data = stream.ToArray();
                string base64 = Convert.ToBase64String(data);

                return base64;
            }
        }

        /// <summary>
        /// Convert to string
        /// Uses invariant culture (always "." as separator char)
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string ToString(decimal Value)
        {
            // Invariant culture is read-only, so a clone is needed before its separator can be
            // set.
            var culture = CultureInfo.InvariantCulture.Clone() as CultureInfo;
            culture.NumberFormat.NumberDecimalSeparator = ".";
            return Value.ToString(culture);
        }

        /// <summary>
        /// Convert to string
        /// Uses invariant culture (always "." as separator char)
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="DefaultValue"></param>
        /// <returns></returns>
        public static string ToString(decimal? Value, decimal? DefaultValue = null)
        {
            var culture = CultureInfo.InvariantCulture.Clone() as CultureInfo;
            culture.NumberFormat.NumberDecimalSeparator = ".";

            return Value != null ? Value.Value.ToString(culture)
                : DefaultValue != null ? DefaultValue.Value.ToString(culture)
                : "";
        }

        /// <summary>
        /// Convert the given date to XML conform data format (yyyy-MM-ddTHH:mm:ss)
        /// You can set a default value (if null you produce blank comments: <TAG /> )
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="DefaultValue"></param>
        /// <returns></returns>
        public static string ToString(DateTime? Value, DateTime? DefaultValue = null)
        {
            // DateTime.Now only fills the local; when both arguments are null the method returns
            // "" first.
            DateTime correctValue = DefaultValue != null ? DefaultValue.Value : DateTime.Now;
            correctValue = Value != null ? Value.Value : correctValue;

            if (Value == null && DefaultValue == null) return "";

            // Always 19 characters (e.g. yyyy-MM-ddTHH:mm:ss); getAsDateTime's fallback relies on
            // these fixed positions.
            return correctValue.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Convert to string
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="DefaultValue"></param>
        /// <returns></returns>
        public static string ToString(bool? Value, bool? DefaultValue = null)
        {
            if (Value == null && DefaultValue == null) return "";

            // Writes "True" or "False"; getAsBoolean accepts those because it lower-cases before
            // comparing.
            return (Value ?? DefaultValue).ToString();
        }

        /// <summary>
        /// Convert to string
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string ToString(int Value)
        {
            return Value.ToString();
        }

        /// <summary>
        /// Surround the given string in XmlCdataSection (they might contain signs that would confuse the XML-Parser( <, > )
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string ToString(string Value)
        {
            // "]]>" would end the section early, so it is split over two sections: "a]]>b" becomes
            // "<![CDATA[a]]]]><![CDATA[>b]]>", which reads back as "a]]>b".
            if (string.IsNullOrEmpty(Value)) return "<![CDATA[" + string.Empty + "]]>";
            else return "<![CDATA[" + Value.Replace("]]>", "]]]]><![CDATA[>") + "]]>";
        }

        #endregion

        #region Convert from String

        public static string getAsString(XPathNavigator xPathNav, string path, string defaultValue = null)
        {
            // An empty node value counts as missing and gives the default.
            if (xPathNav != null &&
                xPathNav.SelectSingleNode(path) != null &&
                !string.IsNullOrEmpty(xPathNav.SelectSingleNode(path).Value))
                return xPathNav.SelectSingleNode(path).Value;

            return defaultValue;
        }

        public static char? getAsChar(XPathNavigator xPathNav, string path, char? defaultValue = null)
        {
            if (xPathNav != null &&
                xPathNav.SelectSingleNode(path) != null &&
                !string.IsNullOrEmpty(xPathNav.SelectSingleNode(path).Value))
                return xPathNav.SelectSingleNode(path).Value[0];

            return defaultValue;
        }

        public static int? getAsInt(XPathNavigator xPathNav, string path, int? defaultValue = null)
        {
            if (xPathNav != null &&
                xPathNav.SelectSingleNode(path) != null &&
                !string.IsNullOrEmpty(xPathNav.SelectSingleNode(path).Value))
                return xPathNav.SelectSingleNode(path).ValueAsInt;

            return defaultValue;
        }

        public static decimal? getAsDecimal(XPathNavigator xPathNav, string path, decimal? defaultValue = null)
        {
            decimal theValue;
            if (xPathNav != null &&
                xPathNav.SelectSingleNode(path) != null &&
                !string.IsNullOrEmpty(xPathNav.SelectSingleNode(path).Value))
            {
                var strValue = xPathNav.SelectSingleNode(path).Value;

                var culture = CultureInfo.InvariantCulture.Clone() as CultureInfo;
                culture.NumberFormat.NumberDecimalSeparator = ".";

                // NumberStyles.Any also allows group separators, so "1,5" parses as 15, not 1.5.
                if (!decimal.TryParse(
                    strValue,
                    NumberStyles.Any,
                    culture,
                    out theValue))
                {
                    System.Diagnostics.Debug.WriteLine("Returning default decimal value: " + defaultValue);
                    return defaultValue;
                }
                System.Diagnostics.Debug.WriteLine(string.Format("String: {0} Decimal: {1}", strValue, theValue));

                return theValue;
            }
            System.Diagnostics.Debug.WriteLine("Returning default decimal value: " + defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// Returns XPath Value as DateTime
        /// Parses: yyyy-MM-ddTHH:mm:ss 
        /// </summary>
        /// <param name="xPathNav"></param>
        /// <param name="path"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static DateTime? getAsDateTime(XPathNavigator xPathNav, string path, DateTime? defaultValue = null)
        {
            DateTime? result = null;

            var strValue = getAsString(xPathNav, path);
            if (string.IsNullOrEmpty(strValue)) return defaultValue;

            try
            {
                try
                {
                    result = DateTime.Parse(strValue, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    // Fixed positions of yyyy-MM-ddTHH:mm:ss: year 0-3, month 5-6, day 8-9, hour
                    // 11-12, minute 14-15, second 17-18. Shorter or non-numeric text throws and
                    // gives the default.
                    result = new DateTime(
                        Convert.ToInt32(strValue.Substring(0, 4)),
                        Convert.ToInt32(strValue.Substring(5, 2)),
                        Convert.ToInt32(strValue.Substring(8, 2)),
                        Convert.ToInt32(strValue.Substring(11, 2)),
                        Convert.ToInt32(strValue.Substring(14, 2)),
                        Convert.ToInt32(strValue.Substring(17, 2)));
                }
            }
            catch
            {
                result = defaultValue;
            }

            return result;
        }


        /// <summary>
        /// Return the value of a XML as a Boolean Value
        /// Parses: (int Value) 1/(bool Value) true as TRUE
        /// </summary>
        /// <param name="xPathNav"></param>
        /// <param name="path"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool? getAsBoolean(XPathNavigator xPathNav, string path, bool? defaultValue = null)
        {
            if (xPathNav != null && xPathNav.SelectSingleNode(path) != null
                && !string.IsNullOrEmpty(xPathNav.SelectSingleNode(path).Value))
                return xPathNav.SelectSingleNode(path).Value == "1" ||
                       xPathNav.SelectSingleNode(path).Value.ToLower() == "true";
            return defaultValue;
        }

        public static Image getAsImage(XPathNavigator xPathNav, string path, Image defaultValue = null)
        {
            if (xPathNav != null && xPathNav.SelectSingleNode(path) != null
                && !string.IsNullOrEmpty(xPathNav.SelectSingleNode(path).Value))
            {
                // First of all, we are going to convert the string to some bytes.
                var strMessageByte = Convert.FromBase64String(xPathNav.SelectSingleNode(path).Value);

                // the stream stays open as long as the image needs it
                var ms = new MemoryStream(strMessageByte, 0, strMessageByte.Length);
                Image image = Image.FromStream(ms, true);
                return image;
            }
            return defaultValue;
        }

        public static long? getAsLong(XPathNavigator xPathNav, string path, int? defaultValue = null)
        {
            if (xPathNav != null &&
                xPathNav.SelectSingleNode(path) != null &&
                !string.IsNullOrEmpty(xPathNav.SelectSingleNode(path).Value))
                return xPathNav.SelectSingleNode(path).ValueAsLong;

            return defaultValue != null ? (long?) defaultValue.Value : null;
        }

        #endregion
    }
}
