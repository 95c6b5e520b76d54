// Stand-in for PaymentServer.TcpPaymentClient, the payment server's client library (another product, not here).
// It sends one request to the payment terminal server at the address it is given, a ParameterString a line,
// and hands each answer to the callbacks: answers without a result code (RC) are status, the first with RC is final.
using System.IO;
using System.Net.Sockets;
using System.Text;
using GlobalFunctions;

namespace PaymentServer
{
    public delegate void ResultDelegate(ParameterString result);

    public delegate void ExecutionDelegate(ParameterString request, ResultDelegate result, ResultDelegate status);

    public class TcpPaymentClient
    {
        private readonly string host;
        private readonly int port;
        private TcpClient client;

        public TcpPaymentClient(string address)
        {
            string[] parts = address.Split(':');
            host = parts[0];
            port = int.Parse(parts[1]);
        }

        public void Execute(ParameterString request, ResultDelegate result, ResultDelegate status)
        {
            client = new TcpClient(host, port);
            var stream = client.GetStream();
            var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            var reader = new StreamReader(stream, Encoding.UTF8);
            writer.WriteLine(request.fullString);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var answer = new ParameterString(line);
                if (string.IsNullOrEmpty(answer.GetStrValue("RC", "")))
                {
                    status(answer);
                    continue;
                }
                result(answer);
                return;
            }
            throw new IOException("The payment server closed the connection without a result.");
        }

        public void Close()
        {
            if (client != null) client.Close();
        }
    }
}
