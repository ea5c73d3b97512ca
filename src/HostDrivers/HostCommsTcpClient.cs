/*
 * Exchanges requests with a host over TCP, optionally wrapped in TLS, reading one reply per
 * Receive. Connect resolves the address, opens the socket and, if SSL is enabled, authenticates.
 * Transmit writes the whole buffer to the TLS or plain stream. Receive starts an asynchronous read
 * into a shared 4096-byte buffer and blocks on an auto-reset event that the read callback sets. A
 * failure inside the callback is kept as text and rethrown by every later Transmit or Receive
 * until OpenSocket clears it on a new connection. Disconnect closes the streams and socket and
 * clears the open flags, so the next Connect rebuilds everything.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.IO;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication.ExtendedProtection;
using System.Security.Authentication;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers
{
    public class HostCommsTcpClient : IDisposable, IHostComms
    {
        private const Int32 ReceiveBufferSize = 4096;

        /// <summary>
        /// In seconds; Receive multiplies it by 1000.
        /// </summary>
        private Int32 _hostReceiveTimeout;
        /// <summary>
        /// When true, the callback keeps reading into the rest of the buffer and signals only when
        /// a read returns 0 bytes or fails. When false, the first chunk ends the wait.
        /// </summary>
        private bool _loopSocketRead;
        private bool _enableSSL;
        private Byte[] _receiveBuffer;
        private Int32 _receiveBufferLength;
        /// <summary>
        /// Empty means no pending error; any other value makes Transmit and Receive throw.
        /// </summary>
        private String _hostCommsException = "";
        private AutoResetEvent _hostCommsEvent;
        private TcpClient _tcpSocket;
        private NetworkStream _tcpipConnectionStream;
        private SslStream _sslConnectionStream;
        private bool _isSSLOpen;
        private bool _isSocketOpen;
        private string _sslProtocol;
        private string _hostIPAddress;
        private string _hostIPPort;

        public HostCommsTcpClient(Int32 hostReceiveTimeout, bool enableSsl, bool loopSocketRead)
        {
            _hostReceiveTimeout = hostReceiveTimeout;
            _enableSSL = enableSsl;
            _loopSocketRead = loopSocketRead;

            _hostCommsEvent = new AutoResetEvent(false);
            _receiveBuffer = new Byte[ReceiveBufferSize];
            _receiveBufferLength = 0;
        }

        public void Dispose()
        {
            if (_tcpipConnectionStream != null)
            {
                _tcpipConnectionStream.Dispose();
            }
        }

        /// <summary>
        /// connectParameters holds [0] a host name or IP string, [1] the port as a boxed Int32, and
        /// [2] the TLS server name, used only when SSL is enabled. If already connected, the method
        /// returns true before the stored address and port are updated.
        /// </summary>
        public Boolean Connect(params Object[] connectParameters)
        {
            if (IsConnected())
            {
                return true;
            }

            _hostIPAddress = (string)connectParameters[0];
            _hostIPPort = ((int)connectParameters[1]).ToString();

            if (!OpenSocket((String)connectParameters[0], (Int32)connectParameters[1]))
            {
                throw new PTxCoreException("TCPClient Connect: Open Socket Error");
            }

            if (_enableSSL && !OpenSsl((String)connectParameters[2]))
            {
                throw new PTxCoreException("TCPClient Connect: Open SSL Connection Error");
            }

            return true;
        }

        private void HostCommsTcpClientStreamReceiveDataListener(IAsyncResult iar)
        {
            Stream receiveStream = (Stream)iar.AsyncState;

            if (receiveStream == null || !receiveStream.CanRead)
            {
                return;
            }

            try
            {
                // EndRead returns 0 once the peer has closed the stream.
                Int32 receivedBytes = receiveStream.EndRead(iar);

                if (receivedBytes > 0)
                {
                    _receiveBufferLength += receivedBytes;

                    if (_loopSocketRead)
                    {
                        // Continues at the current fill offset; for example, after 1000 bytes the
                        // next read targets bytes 1000..4095, at most 3096.
                        receiveStream.BeginRead(_receiveBuffer, _receiveBufferLength, ReceiveBufferSize - _receiveBufferLength, new AsyncCallback(HostCommsTcpClientStreamReceiveDataListener), receiveStream);
                    }
                    else
                    {
                        _hostCommsEvent.Set();
                    }
                    return;
                }
                else if (receivedBytes == 0)
                {
                    // End of stream wakes Receive with whatever has been gathered so far.
                    _hostCommsEvent.Set();
                }
            }
            catch (Exception ex)
            {
                // The wait ends normally, but later Transmit and Receive calls throw with this
                // text.
                _hostCommsException = "HostCommsTcpClientStreamReceiveDataListener: " + ex.Message;
                _hostCommsEvent.Set();
            }
        }

        public Boolean Transmit(Byte[] buffer)
        {
            if (_hostCommsException.Length != 0)
            {
                throw new PTxCoreException("TCPClient Transmit: " + _hostCommsException);
            }

            if (buffer == null)
            {
                throw new PTxCoreException("TCPClient Transmit: Empty Transmit Buffer");
            }

            if (_enableSSL)
            {
                _sslConnectionStream.Write(buffer, 0, buffer.Length);
                _sslConnectionStream.Flush();
                return true;
            }
            else
            {
                _tcpipConnectionStream.Write(buffer, 0, buffer.Length);
                _tcpipConnectionStream.Flush();
                return true;
            }
        }

        public Byte[] Receive()
        {
            if (_hostCommsException.Length != 0)
            {
                throw new PTxCoreException("TCPClient Receive: " + _hostCommsException);
            }

            // Clears a signal left by an earlier callback and starts the reply at offset 0.
            _hostCommsEvent.Reset();
            _receiveBufferLength = 0;

            if (_enableSSL)
            {
                _sslConnectionStream.BeginRead(_receiveBuffer, 0, ReceiveBufferSize, new AsyncCallback(HostCommsTcpClientStreamReceiveDataListener), _sslConnectionStream);
            }
            else
            {
                _tcpipConnectionStream.BeginRead(_receiveBuffer, 0, ReceiveBufferSize, new AsyncCallback(HostCommsTcpClientStreamReceiveDataListener), _tcpipConnectionStream);
            }

            // On timeout, the connection is dropped and null is returned. An empty reply also
            // returns null, so callers tell the two apart only through the connection state.
            if (!_hostCommsEvent.WaitOne(_hostReceiveTimeout * 1000))
            {
                Disconnect();
                return null;
            }
            else if (_receiveBufferLength > 0)
            {
                Byte[] buffer = new Byte[_receiveBufferLength];
                Array.Copy(_receiveBuffer, buffer, _receiveBufferLength);
                return buffer;
            }

            return null;
        }

        /// <summary>
        /// Errors during teardown are swallowed; the flags and socket are reset regardless, and the
        /// method always returns true.
        /// </summary>
        public Boolean Disconnect()
        {
            try
            {
                if (_sslConnectionStream != null)
                {
                    _sslConnectionStream.Close();
                    _sslConnectionStream.Dispose();
                }

                if (_tcpipConnectionStream != null)
                {
                    _tcpipConnectionStream.Close();
                    _tcpipConnectionStream.Dispose();
                }

                if (_tcpSocket != null)
                {
                    if (_tcpSocket.Connected)
                    {
                        _tcpSocket.Close();
                    }
                }
            }
            catch
            {
            }

            _isSSLOpen = false;
            _isSocketOpen = false;
            _tcpSocket = null;

            return true;
        }

        protected bool OpenSocket(String hostIPAddress, Int32 hostIPPort)
        {
            try
            {
                // Reuses a socket that still reports Connected; any exception from this check is
                // ignored and a new socket is opened.
                if (_tcpSocket != null && _tcpSocket.Connected)
                {
                    return true;
                }
            }
            catch
            {
                // not critial
            }

            _isSocketOpen = false;
            _isSSLOpen = false;
            // A new connection starts with no stored error.
            _hostCommsException = "";

            String hostIPOption = GetHostIPAddress(hostIPAddress);

            // The constructor connects synchronously and throws SocketException on failure, so the
            // false path of Connect is not reached from here.
            _tcpSocket = new System.Net.Sockets.TcpClient(hostIPOption, hostIPPort);

            _tcpipConnectionStream = _tcpSocket.GetStream();

            _isSocketOpen = true;

            return true;
        }

        protected String GetHostIPAddress(String address)
        {
            IPAddress ip;

            // A literal IP address is used as given; otherwise the first address DNS returns is
            // used, whether IPv4 or IPv6.
            if (IPAddress.TryParse(address, out ip))
            {
                return ip.ToString();
            }

            try
            {
                IPAddress[] arrAddress = System.Net.Dns.GetHostEntry(address).AddressList;
                return arrAddress[0].ToString();
            }
            catch (SocketException socketException)
            {
                throw new PTxCoreException("An Error was encountered when resolving the IP Address: " + socketException.Message, socketException.GetType().Name);
            }
        }

        /// <summary>
        /// With SSL enabled, both the TLS flag and the socket flag must be set before the socket's
        /// Connected state is consulted.
        /// </summary>
        protected Boolean IsConnected()
        {
            if (_enableSSL)
            {
                if (!_isSSLOpen)
                {
                    return false;
                }
            }

            if (!_isSocketOpen)
            {
                return false;
            }

            try
            {
                if (_tcpSocket.Connected)
                {
                    return true;
                }
            }
            catch
            {
                Disconnect();
            }

            return false;
        }

        protected Boolean OpenSsl(String hostSslServer)
        {
            if (!_enableSSL || _isSSLOpen)
            {
                return true;
            }

            _isSSLOpen = false;

            // leaveInnerStreamOpen is false, so closing this SslStream also closes the socket
            // stream beneath it.
            _sslConnectionStream = new SslStream(_tcpSocket.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);

            var certs = new X509Certificate2Collection();

            // Authenticates against hostSslServer with no client certificates, TLS 1.2 or 1.3
            // only, and no revocation check. A failure throws instead of returning false.
            _sslConnectionStream.AuthenticateAsClient(hostSslServer, certs, SslProtocols.Tls12 | SslProtocols.Tls13, false);

            _sslProtocol = _sslConnectionStream.SslProtocol.ToString();

            _isSSLOpen = true;

            return true;
        }

        /// <summary>
        /// Accepts a certificate with no errors, or with only a name mismatch when
        /// AllowSslCertificateNameMismatch is set. Because the test is an exact equality, a
        /// mismatch combined with a chain error is rejected.
        /// </summary>
        private Boolean ValidateServerCertificate(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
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

        public override String ToString()
        {
            return "Host IP Port: " + _hostIPPort + ", Host IP Address: " + _hostIPAddress + ", SSL Protocol: " + _sslProtocol;
        }
    }
}
