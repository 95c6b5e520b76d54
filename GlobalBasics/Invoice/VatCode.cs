/*
 * Holds one VAT code with its rate, display name, id and update time, read from and written to a
 * small XML element that uses the same element names in both directions.
 */
using System;
using System.Xml.XPath;

namespace GlobalBasics.Invoice
{
    public class VatCode
    {
        public string Code { get; set; }
        public decimal? VatRate { get; set; }
        public string FriendlyName { get; set; }
        public DateTime? LastUpdate { get; set; }
        public long Id { get; set; }
        public VatCode()
        {
        }

        public VatCode(XPathNavigator xPathNav)
        {
            // A missing VatRate element reads as -1 rather than as null or 0.
            int vatRateDefVal = -1;
            this.VatRate = XMLHelper.getAsDecimal(xPathNav, "VatRate", vatRateDefVal);
            this.Code = XMLHelper.getAsString(xPathNav, "VatCode", null);
            this.LastUpdate = XMLHelper.getAsDateTime(xPathNav, "LastUpdate", null);
            this.FriendlyName = XMLHelper.getAsString(xPathNav, "friendlyname", null);
            // A missing id becomes 0.
            this.Id = XMLHelper.getAsLong(xPathNav, "id", null) ?? 0;
        }
        public string ToXML()
        {
            string res = "<vatcode>" + System.Environment.NewLine;
            res += "    <VatRate>" + XMLHelper.ToString(this.VatRate) + "</VatRate>" + System.Environment.NewLine;
            res += "    <VatCode>" + XMLHelper.ToString(this.Code) + "</VatCode>" + System.Environment.NewLine;
            res += "    <friendlyname>" + XMLHelper.ToString(this.FriendlyName) + "</friendlyname>" + System.Environment.NewLine;
            // Cast to decimal so the long id goes through the decimal overload of
            // XMLHelper.ToString.
            res += "    <id>" + XMLHelper.ToString((decimal)this.Id) + "</id>" + System.Environment.NewLine;
            res += "    <LastUpdate>" + XMLHelper.ToString(this.LastUpdate) + "</LastUpdate>" + System.Environment.NewLine;
            res += "</vatcode>" + System.Environment.NewLine;
            return res;
        }
    }
}
