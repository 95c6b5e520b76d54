/*
 * Holds one shop's header or footer layout: left, center and right text plus an image path, loaded
 * either from a database row or from XML and written back by ToXML. The kind is kept as a raw
 * string and is only turned into an IDType when Type is read.
 */
using System;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.Drawing;
using System.IO;
namespace GlobalBasics.Invoice
{
    public class InvoiceHeaderData
    {
        public enum IDType : int { HeaderA4 = 1, HeaderBon = 2, FooterA4 = 11, FooterBon = 12 };

        public int ShopID { get; private set; }
        /// <summary>
        /// The match is exact and case-sensitive on the lowercase names; any other value, such as
        /// "HeaderBon" or an empty string from a row, falls back to HeaderA4.
        /// </summary>
        public IDType Type
        {
            get
            {
                IDType res = IDType.HeaderA4;
                switch (type)
                {
                    case "headera4": res = IDType.HeaderA4; break;
                    case "headerbon": res = IDType.HeaderBon; break;
                    case "footera4": res = IDType.FooterA4; break;
                    case "footerbon": res = IDType.FooterBon; break;
                    default: break;
                }
                return res;
            }
        }

        public string Left { get; private set; }
        public string Center { get; private set; }
        public string Right { get; private set; }
        public string ImageUrl { get; private set; }
        public string Image { get; private set; }

        private string type = "";

        public InvoiceHeaderData(SqlDataReader rdr)
        {
            this.ShopID = Convert.ToInt32(rdr["shopid"]);
            this.Left = Convert.ToString(rdr["left"]);
            this.Center = Convert.ToString(rdr["center"]);
            this.Right = Convert.ToString(rdr["right"]);
            // The row column is named image while the XML element is imageurl; both fill ImageUrl.
            this.ImageUrl = Convert.ToString(rdr["image"]);

            this.type = Convert.ToString(rdr["type"]);

        }

        public InvoiceHeaderData(XPathNavigator xPath)
        {
            this.ShopID = XMLHelper.getAsInt(xPath, "shopid", 0) ?? 0;
            // A missing type element defaults to headera4, matching the fallback in Type.
            this.type = XMLHelper.getAsString(xPath, "type", "headera4");
            this.Left = XMLHelper.getAsString(xPath, "left", "");
            this.Center = XMLHelper.getAsString(xPath, "center", "");
            this.Right = XMLHelper.getAsString(xPath, "right", "");
            this.ImageUrl = XMLHelper.getAsString(xPath, "imageurl", "");
        }

        /// <summary>
        /// Loads the bitmap only when ImageUrl names an existing file, hands it to
        /// XMLHelper.ToString for the image element, and disposes it before returning; with no
        /// file, the image element gets whatever XMLHelper.ToString returns for null.
        /// </summary>
        public string ToXML()
        {
            Image img = File.Exists(ImageUrl) ? new Bitmap(ImageUrl) : null;
            string res = "<invoicedata>" + Environment.NewLine;
            res += "    <shopid>" + XMLHelper.ToString(this.ShopID) + "</shopid>" + Environment.NewLine;
            res += "    <type>" + XMLHelper.ToString(this.type) + "</type>" + Environment.NewLine;
            res += "    <left>" + XMLHelper.ToString(this.Left) + "</left>" + Environment.NewLine;
            res += "    <center>" + XMLHelper.ToString(this.Center) + "</center>" + Environment.NewLine;
            res += "    <right>" + XMLHelper.ToString(this.Right) + "</right>" + Environment.NewLine;
            res += "    <imageurl>" + XMLHelper.ToString(this.ImageUrl) + "</imageurl>" + Environment.NewLine;
            res += "    <image>" + XMLHelper.ToString(img) + "</image>" + Environment.NewLine;
            if (img != null) img.Dispose();
            res += "</invoicedata>" + Environment.NewLine;
            return res;
        }
    }
}
