/*
 * Sends each request to the host as an HTTP POST and reads the reply body as bytes. Connect builds
 * a new request with the receive timeout, HTTP/1.0, no keep-alive and the given credentials, and
 * sets process-wide TLS options and a certificate check. Transmit writes the body, and Receive
 * fetches the response. An HttpWebRequest serves a single exchange, so Connect must run before
 * each Transmit and Receive pair; Disconnect and Dispose do nothing.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers
{
    public class HostCommsWebRequest : IHostComms
    {
        private HttpWebRequest _httpWebRequest;
        private int _hostReceiveTimeout;
        private string _sslProtocol;
        private string _hostIPAddress;

        public HostCommsWebRequest(Int32 hostReceiveTimeout)
        {
            _hostReceiveTimeout = hostReceiveTimeout;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// connectParameters holds [0] the URL, [1] the user name and [2] the password.
        /// </summary>
        public Boolean Connect(params Object[] connectParameters)
        {
            _httpWebRequest = (HttpWebRequest)HttpWebRequest.Create((String)connectParameters[0]);
            _httpWebRequest.Timeout = _hostReceiveTimeout * 1000;
            _httpWebRequest.KeepAlive = false;
            _httpWebRequest.ProtocolVersion = HttpVersion.Version10; //Version11 Fails under Mono
            _httpWebRequest.Method = "POST";
            _httpWebRequest.Credentials = new NetworkCredential((String)connectParameters[1], (String)connectParameters[2]);

            // These ServicePointManager settings are static, so they apply to every connection in
            // the process and replace any callback set earlier.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);

            // Records the enum text, for example "Tls12, Tls13".
            _sslProtocol = ServicePointManager.SecurityProtocol.ToString();
            _hostIPAddress = (string)connectParameters[0];

            return true;
        }

        private Boolean ValidateServerCertificate(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }
            else if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch && PTxCoreProperties.AllowSslCertificateNameMismatch)
            {
                // want to allow cert name mis-match
                return true;
            }

            // Do not allow this client to communicate with unauthenticated servers.
            return false;
        }

        public Boolean Transmit(Byte[] buffer)
        {
            if (buffer == null)
            {
                throw new PTxCoreException("WebRequest Transmit: Empty Transmit Buffer");
            }

            _httpWebRequest.ContentType = "application/x-www-form-urlencoded";
            // Must be set before GetRequestStream; writing a different number of bytes makes the
            // stream throw.
            _httpWebRequest.ContentLength = buffer.Length;

            Stream stream = _httpWebRequest.GetRequestStream();
            stream.Write(buffer, 0, buffer.Length);
            stream.Close();

            return true;
        }

        public Byte[] Receive()
        {
            HttpWebResponse httpWebResponse = (HttpWebResponse)_httpWebRequest.GetResponse();
            // A non-success status makes GetResponse throw WebException. The body is decoded as
            // text and then re-encoded as ASCII, so non-ASCII characters become '?'.
            Byte[] httpResponseBytes = Encoding.ASCII.GetBytes((new StreamReader(httpWebResponse.GetResponseStream())).ReadToEnd());
            httpWebResponse.Close();

            return httpResponseBytes;
        }

        public Boolean Disconnect()
        {
            return true;
        }

        public override String ToString()
        {
            return "Host IP Address: " + _hostIPAddress + ", SSL Protocol: " + _sslProtocol;
        }
    }
}
