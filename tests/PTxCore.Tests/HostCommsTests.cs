/*
 * Runs the host transports against real loopback servers. It covers a plain TCP client, the same
 * client over TLS, and an HTTP POST client. Each test opens a listener on port 0 so the system
 * picks a free port, starts a one-shot fake host on a worker task through Serve or Answer, then
 * calls Connect, Transmit and Receive in that order. The bytes the host saw are read afterwards
 * from the task's Result. TLS tests put a fresh self-signed certificate into the current user's
 * root store and remove it in finally, and tests that change the static name-mismatch switch reset
 * it there too.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using TELNOVO.PaymentTransactionEngine;
using TELNOVO.PaymentTransactionEngine.HostDrivers;
using Xunit;

namespace PTxCore.Tests
{
    public class HostCommsTests
    {
        /// <summary>A loopback host that answers one request, or stays silent when reply is null.</summary>
        private static Task<byte[]> Serve(TcpListener listener, byte[] reply, Func<Stream, Stream> wrap = null)
        {
            // The fake host runs on a worker task so the test thread can act as the client; the
            // request bytes come back through the task once the exchange ends.
            return Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (Stream stream = (wrap ?? (s => s))(client.GetStream()))
                {
                    byte[] buffer = new byte[256];
                    // One Read of up to 256 bytes is taken as the whole request, which is enough
                    // for the short messages these tests send.
                    int n = stream.Read(buffer, 0, buffer.Length);
                    // When reply is null, the second Read blocks until the client sends more or
                    // closes, so the socket stays open with no answer and only the client's
                    // timeout can end its Receive.
                    if (reply != null) stream.Write(reply, 0, reply.Length);
                    else stream.Read(buffer, n, buffer.Length - n);
                    // Only the n bytes from the first read are returned; anything caught by the
                    // silent-mode second read is dropped.
                    return buffer[..n];
                }
            });
        }

        [Fact]
        public void TcpClientTransmitsAndReceivesTheHostReply()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // The listener was bound to port 0, so the real port is read back from
                // LocalEndpoint.
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                Task<byte[]> host = Serve(listener, Encoding.ASCII.GetBytes("0210 APPROVED"));
                // The silent-host test lowers the first argument to 1 for a quick timeout; the
                // second argument is false here, so the exchange is plain TCP.
                var comms = new HostCommsTcpClient(5, false, false);

                Assert.True(comms.Connect("127.0.0.1", port));
                Assert.True(comms.Transmit(Encoding.ASCII.GetBytes("0200 REQUEST")));
                Assert.Equal("0210 APPROVED", Encoding.ASCII.GetString(comms.Receive()));
                // host.Result waits for the fake host to finish, so this checks the exact bytes
                // that arrived on the socket.
                Assert.Equal("0200 REQUEST", Encoding.ASCII.GetString(host.Result));
                Assert.Contains("Host IP Port: " + port, comms.ToString());
                Assert.True(comms.Disconnect());
                // Once disconnected, Transmit throws PTxCoreException instead of returning false.
                Assert.Throws<PTxCoreException>(() => comms.Transmit(null));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void SilentHostGivesNullAfterTheTimeout()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // The host task is left running and never answers, so Receive can only end by
                // timing out.
                Serve(listener, null);
                var comms = new HostCommsTcpClient(1, false, false);
                comms.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                comms.Transmit(new byte[] { 1, 2, 3 });
                // A timeout makes Receive return null rather than throw.
                Assert.Null(comms.Receive());
            }
            finally
            {
                listener.Stop();
            }
        }

        private static X509Certificate2 LocalhostCertificate()
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            // The subject alternative name carries "localhost", so only that server name matches
            // the certificate in the name-check test.
            san.AddDnsName("localhost");
            request.CertificateExtensions.Add(san.Build());
            // Exporting to PKCS#12 and loading it back gives a certificate whose private key
            // SslStream can use on the server side. The validity runs from a day before now to a
            // day after, so small clock differences do not reject it.
            return X509CertificateLoader.LoadPkcs12(
                request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)).Export(X509ContentType.Pfx), null);
        }

        private static Func<Stream, Stream> TlsServer(X509Certificate2 certificate) => s =>
        {
            var ssl = new SslStream(s);
            // The server accepts TLS 1.2 only and asks for no client certificate, which is why the
            // name-check test expects "SSL Protocol: Tls12" in the client's description.
            ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
            return ssl;
        };

        [Fact]
        public void TlsReadErrorDoesNotOutliveAReconnect()
        {
            using X509Certificate2 certificate = LocalhostCertificate();
            using var publicCertificate = X509CertificateLoader.LoadCertificate(certificate.RawData);
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // Adding the public part to the current user's root store lets the client's chain
            // check accept the self-signed certificate; finally takes it out again.
            store.Add(publicCertificate);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                Task.Run(() =>
                {
                    using TcpClient client = listener.AcceptTcpClient();
                    // The SslStream wraps client.GetStream(), so the next line can write raw bytes
                    // to the same socket and bypass the TLS layer.
                    TlsServer(certificate)(client.GetStream()).Read(new byte[16], 0, 16);
                    // A record that fails to decrypt makes the client's read throw.
                    client.GetStream().Write(new byte[] { 0x17, 3, 3, 0, 5, 1, 2, 3, 4, 5 });
                });
                // Setting the second argument to true makes the client use TLS; the third Connect
                // argument is the name the server certificate must match.
                var comms = new HostCommsTcpClient(5, true, false);
                comms.Connect("127.0.0.1", port, "localhost");
                comms.Transmit(new byte[] { 1 });
                // The bad record makes Receive return null instead of throwing.
                Assert.Null(comms.Receive());
                // After the failed read the connection is treated as broken, so the next Transmit
                // throws.
                Assert.Throws<PTxCoreException>(() => comms.Transmit(new byte[] { 1 }));
                comms.Disconnect();

                // A second, normal TLS host on the same listener shows that Disconnect followed by
                // Connect clears the earlier read failure.
                Task<byte[]> host = Serve(listener, Encoding.ASCII.GetBytes("SECURE REPLY"), TlsServer(certificate));
                Assert.True(comms.Connect("127.0.0.1", port, "localhost"));
                Assert.True(comms.Transmit(Encoding.ASCII.GetBytes("SECURE REQUEST")));
                Assert.Equal("SECURE REPLY", Encoding.ASCII.GetString(comms.Receive()));
            }
            finally
            {
                listener.Stop();
                store.Remove(publicCertificate);
            }
        }

        /// <summary>
        /// The cases, in order: the name matches an accepted certificate; another name with
        /// mismatch not allowed fails; another name passes once mismatch is allowed; allowing a
        /// mismatch does not get an unaccepted certificate through.
        /// </summary>
        [Theory]
        [InlineData("localhost", false, true, true)]
        [InlineData("otherhost", false, true, false)]
        [InlineData("otherhost", true, true, true)]
        [InlineData("otherhost", true, false, false)]
        public void TlsHostIsCheckedByItsCertificateName(string serverName, bool allowMismatch, bool trusted, bool connects)
        {
            using X509Certificate2 certificate = LocalhostCertificate();
            using var publicCertificate = X509CertificateLoader.LoadCertificate(certificate.RawData);
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            if (trusted) store.Add(publicCertificate);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // This static switch is shared by every test, so it is reset in finally and the
            // assembly runs its tests one at a time.
            PTxCoreProperties.AllowSslCertificateNameMismatch = allowMismatch;
            try
            {
                Task<byte[]> host = Serve(listener, Encoding.ASCII.GetBytes("SECURE REPLY"), TlsServer(certificate));
                var comms = new HostCommsTcpClient(5, true, false);
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                if (!connects)
                {
                    // A refused certificate shows up at Connect as AuthenticationException, not as
                    // a false return.
                    Assert.Throws<AuthenticationException>(() => comms.Connect("127.0.0.1", port, serverName));
                    return;
                }
                Assert.True(comms.Connect("127.0.0.1", port, serverName));
                comms.Transmit(Encoding.ASCII.GetBytes("SECURE REQUEST"));
                Assert.Equal("SECURE REPLY", Encoding.ASCII.GetString(comms.Receive()));
                Assert.Equal("SECURE REQUEST", Encoding.ASCII.GetString(host.Result));
                Assert.Contains("SSL Protocol: Tls12", comms.ToString());
                comms.Disconnect();
            }
            finally
            {
                PTxCoreProperties.AllowSslCertificateNameMismatch = false;
                listener.Stop();
                store.Remove(publicCertificate);
            }
        }

        private static HttpListener StartHttpHost(out string url, AuthenticationSchemes schemes = AuthenticationSchemes.Anonymous)
        {
            // HttpListener needs a concrete port in its prefix, so a throwaway TcpListener on port
            // 0 finds a free port and releases it before the prefix is registered.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            url = "http://127.0.0.1:" + port + "/host/";
            // With Basic the listener challenges the first request, and the client has to retry
            // with its credentials.
            var listener = new HttpListener { AuthenticationSchemes = schemes };
            listener.Prefixes.Add(url);
            listener.Start();
            return listener;
        }

        private static Task<string> Answer(HttpListener listener, int status, string reply)
        {
            return Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // Only Basic identities add "name:password"; an anonymous request gives an empty
                // string.
                string user = context.User?.Identity is HttpListenerBasicIdentity identity ? identity.Name + ":" + identity.Password : "";
                context.Response.StatusCode = status;
                byte[] bytes = Encoding.ASCII.GetBytes(reply);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
                // The summary has the form "method content-type body user", so one string
                // comparison checks all four parts.
                return context.Request.HttpMethod + " " + context.Request.ContentType + " " + body + " " + user;
            });
        }

        [Fact]
        public void WebRequestPostsTheBodyAndReturnsTheReply()
        {
            using HttpListener listener = StartHttpHost(out string url);
            Task<string> host = Answer(listener, 200, "RESULT=APPROVED");
            var comms = new HostCommsWebRequest(5);

            Assert.True(comms.Connect(url, "user", "secret"));
            Assert.True(comms.Transmit(Encoding.ASCII.GetBytes("amount=1250&pan=4111")));
            Assert.Equal("RESULT=APPROVED", Encoding.ASCII.GetString(comms.Receive()));
            // The trailing space is the empty user part, because this listener is anonymous.
            Assert.Equal("POST application/x-www-form-urlencoded amount=1250&pan=4111 ", host.Result);
            Assert.Contains(url, comms.ToString());
        }

        [Fact]
        public void WebRequestAnswersABasicChallengeWithItsCredentials()
        {
            using HttpListener listener = StartHttpHost(out string url, AuthenticationSchemes.Basic);
            Task<string> host = Answer(listener, 200, "OK");
            var comms = new HostCommsWebRequest(5);
            comms.Connect(url, "merchant", "s3cret");
            comms.Transmit(Encoding.ASCII.GetBytes("a=1"));

            Assert.Equal("OK", Encoding.ASCII.GetString(comms.Receive()));
            // The credentials appear only because the Basic challenge made the client send them.
            Assert.Equal("POST application/x-www-form-urlencoded a=1 merchant:s3cret", host.Result);
        }

        [Fact]
        public void WebRequestRefusesAnUntrustedHostEvenWithNameMismatchAllowed()
        {
            using X509Certificate2 certificate = LocalhostCertificate();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Mismatch is allowed, but the certificate is never added to the root store, so the
            // refusal has to come from the chain check.
            PTxCoreProperties.AllowSslCertificateNameMismatch = true;
            try
            {
                // StartHttpHost only builds http prefixes, so the HTTPS host is a raw HTTP/1.0
                // reply sent through Serve over TLS.
                Serve(listener, Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 2\r\n\r\nOK"), TlsServer(certificate));
                var comms = new HostCommsWebRequest(5);
                comms.Connect("https://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/", "user", "secret");
                comms.Transmit(Encoding.ASCII.GetBytes("a=1"));
                // The failure appears at Receive, the call that waits for the host's answer.
                Assert.Throws<WebException>(() => comms.Receive());
            }
            finally
            {
                PTxCoreProperties.AllowSslCertificateNameMismatch = false;
                listener.Stop();
            }
        }

        [Fact]
        public void WebRequestHttpErrorThrows()
        {
            using HttpListener listener = StartHttpHost(out string url);
            Answer(listener, 500, "FAILED");
            var comms = new HostCommsWebRequest(5);
            comms.Connect(url, "user", "secret");
            comms.Transmit(Encoding.ASCII.GetBytes("a=1"));

            // A 500 status is raised from Receive as WebException rather than handed back as a
            // body.
            Assert.Throws<WebException>(() => comms.Receive());
            Assert.Throws<PTxCoreException>(() => comms.Transmit(null));
        }
    }
}
