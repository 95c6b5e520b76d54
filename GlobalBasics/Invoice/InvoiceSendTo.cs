/*
 * Sends a text either by SMS, through an HTTP GET to a gateway URL, or by e-mail over SMTP. Both
 * methods return success as a bool and put any caught exception message in Message, leaving it
 * empty on success.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.IO;

namespace GlobalBasics.Invoice
{
    public class InvoiceSendTo
    {
        public static bool sendSMS(string URL, string phonenumber,string Text, out string Message)
        {
            WebRequest req = null;
            WebResponse rsp = null;
            Stream strm = null;
            StreamReader sr = null;

            // The parameters are appended straight onto URL, so the caller's URL must already end
            // in ? or &. A null phone number or text makes EscapeDataString throw here, outside
            // the try, so it does not become a false result.
            URL += "phone=" + Uri.EscapeDataString(phonenumber) + "&text=" + Uri.EscapeDataString(Text);
            try
            {
                req = WebRequest.Create(URL);
                rsp = req.GetResponse();
                strm = rsp.GetResponseStream();
                sr = new StreamReader(strm);
                // The body is read but not used: success only means no exception. GetResponse
                // throws a WebException on HTTP error statuses, which returns false.
                string line = sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return false;
            }
            finally
            {
                if (rsp != null) rsp.Close();
            }
            Message = "";
            return true;
        }

        public static bool sendMail(string SMTPHost,int Port,bool TLS,string Username,string Password ,string MailAddressFrom, string MailAddressTo, string Subject, string Text,out string Message)
        {
            MailMessage message = null; 
            SmtpClient client = null;
            try
            {
                // setup Smtp authentication
                message = new MailMessage(MailAddressFrom, MailAddressTo);
                client = new SmtpClient();
                client.Port = Port;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                client.UseDefaultCredentials = false;
                client.Host = SMTPHost;
                client.EnableSsl = TLS;
                // Credentials are set when either the username or the password is non-empty. With
                // both empty, the client sends none, since default credentials are switched off.
                if (!string.IsNullOrEmpty(Username) || !string.IsNullOrEmpty(Password))
                {
                    client.Credentials = new NetworkCredential(Username, Password);
                }
                message.Subject = Subject;
                message.Body = Text;
                client.Send(message);
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return false;
            }
            finally
            {
                if (message != null) message.Dispose();
                if (client != null) client.Dispose();
            }
            Message = "";
            return true;
        }
    }
}
