/*
 * Tests the DeviceComms transports against real endpoints: a loopback TCP listener for Ethernet,
 * and socat pseudo-terminal pairs for serial and Bluetooth. PtyPair starts socat with two linked
 * pty devices, hands the transport one end and the test the other, so bytes written on either side
 * are read on the opposite one. The serial and Bluetooth tests depend on socat being on the path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TELNOVO.PaymentTransactionEngine;
using Xunit;

namespace PTxCore.Tests
{
    /// <summary>A socat pseudo-terminal pair: what is written on one end is read on the other.</summary>
    internal sealed class PtyPair : IDisposable
    {
        private readonly Process _socat;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ptxcore-pty-" + Guid.NewGuid().ToString("N"));
        public readonly string Device, Peer;

        public PtyPair()
        {
            Directory.CreateDirectory(_folder);
            Device = Path.Combine(_folder, "device");
            Peer = Path.Combine(_folder, "peer");
            // Raw mode with echo off passes bytes unchanged and keeps them from coming back to the
            // sender. The two -d flags make socat log to stderr.
            _socat = Process.Start(new ProcessStartInfo("socat", $"-d -d pty,raw,echo=0,link={Device} pty,raw,echo=0,link={Peer}") { RedirectStandardError = true });
            // Stderr is redirected, so it is drained asynchronously to keep socat from stalling on
            // a full pipe.
            _socat.BeginErrorReadLine();
            // Waits up to 100 × 50 ms, about five seconds, for socat to create both links. The
            // constructor returns even if they never appear, leaving the later Open to fail.
            for (int i = 0; i < 100 && !(File.Exists(Device) && File.Exists(Peer)); i++)
                Thread.Sleep(50);
        }

        public SerialPort OpenPeer()
        {
            // The port runs at 9600 baud with no parity and 8 data bits. The 3-second read timeout
            // makes a missing reply fail the test instead of hanging it.
            var port = new SerialPort(Peer, 9600, Parity.None, 8) { ReadTimeout = 3000 };
            port.Open();
            return port;
        }

        public void Dispose()
        {
            _socat.Kill();
            // Waiting for exit makes sure socat is gone before the folder holding its links is
            // deleted.
            _socat.WaitForExit();
            Directory.Delete(_folder, true);
        }
    }

    public class DeviceCommsTests
    {
        /// <summary>
        /// Reads byte by byte until count bytes have arrived, and each ReadByte obeys the port's
        /// read timeout. Bytes are cast straight to chars, so only single-byte text comes back
        /// intact.
        /// </summary>
        private static string ReadExactly(SerialPort port, int count)
        {
            var text = new StringBuilder();
            while (text.Length < count)
                text.Append((char)port.ReadByte());
            return text.ToString();
        }

        [Fact]
        public void EthernetTransportExchangesMessagesWithThePINPad()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var comms = new DeviceCommsEthernet();
            var trace = new List<string>();
            comms.TraceEvent += (s, e) => trace.Add(e.TraceText);
            try
            {
                // The transport connects first, and the listener queues that connection, so
                // AcceptTcpClient then returns the PIN pad side.
                comms.Open("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                using TcpClient pinpad = listener.AcceptTcpClient();
                NetworkStream stream = pinpad.GetStream();
                Assert.True(comms.IsOpen);

                // The nine bytes are STX, the text 00.0000 and ETX. The title Online labels the
                // trace entry.
                comms.Send(Encoding.ASCII.GetBytes("\x02" + "00.0000\x03"), 9, "Online");
                byte[] request = new byte[9];
                Assert.Equal(9, stream.Read(request, 0, 9));
                Assert.Equal("\x02" + "00.0000\x03", Encoding.ASCII.GetString(request));

                stream.Write(Encoding.ASCII.GetBytes("ACKNAK"));
                // Receive returns every byte waiting, so both replies arrive together.
                // RemoveFromReceiveBuffer then drops the first three, labelled ACK, leaving NAK
                // for the next Receive.
                Assert.Equal("ACKNAK", Encoding.ASCII.GetString(comms.Receive(3000)));
                comms.RemoveFromReceiveBuffer(3, "ACK");
                Assert.Equal("NAK", Encoding.ASCII.GetString(comms.Receive(3000)));

                // A Cancel from another thread after 200 ms ends a Receive that would otherwise
                // wait 5 s. A later Receive with nothing pending ends in a timeout instead.
                Task.Run(() => { Thread.Sleep(200); comms.Cancel(); });
                Assert.Throws<DeviceCommsBase.ReceiveCancelledException>(() => comms.Receive(5000));
                Assert.Throws<DeviceCommsBase.CommandTimeoutException>(() => comms.Receive(300));

                comms.Close();
                Assert.False(comms.IsOpen);
                Assert.Contains(trace, t => t.EndsWith(": Online" + Environment.NewLine));
                // Trace lines start with > for sent and < for received data, followed by the
                // 1-based byte range and the bytes in hex.
                Assert.Contains(trace, t => t.StartsWith("> 0001-0009   02 30 30"));
                Assert.Contains(trace, t => t.StartsWith("< 0001-0003   41 43 4B"));
            }
            finally
            {
                comms.Dispose();
                listener.Stop();
            }
        }

        [Fact]
        public void SerialTransportTalksThroughAPseudoTerminal()
        {
            using var pty = new PtyPair();
            using SerialPort pinpad = pty.OpenPeer();
            var comms = new DeviceCommsSerial();
            try
            {
                comms.Open(pty.Device, 9600, 8, Parity.None);
                Assert.True(comms.IsOpen);

                comms.Send(Encoding.ASCII.GetBytes("STATUS"), 6, "Status");
                Assert.Equal("STATUS", ReadExactly(pinpad, 6));

                pinpad.Write("READY");
                Assert.Equal("READY", Encoding.ASCII.GetString(comms.Receive(3000)));
                comms.Close();
                Assert.False(comms.IsOpen);
            }
            finally
            {
                comms.Dispose();
            }
        }

        [Fact]
        public void SerialOpenNeedsPortBaudDataBitsAndParity()
        {
            // Open without a parity argument is refused with this message even though a port, baud
            // and data bits are given. The Bluetooth open likewise needs parity.
            var e = Assert.Throws<PTxCoreException>(() => new DeviceCommsSerial().Open("/dev/null", 9600, 8));
            Assert.Equal("No PC Card Reader selected!", e.Message);
            Assert.Throws<PTxCoreException>(() => new DeviceCommsBluetooth().Open("a", "b", 9600, 8));
        }

        [Fact]
        public void BluetoothPairSendsOnOutgoingAndReceivesOnIncomingOnly()
        {
            using var outgoing = new PtyPair();
            using var incoming = new PtyPair();
            using SerialPort outgoingPeer = outgoing.OpenPeer();
            using SerialPort incomingPeer = incoming.OpenPeer();
            var comms = new DeviceCommsBluetooth();
            try
            {
                // Two pty pairs stand for the two Bluetooth channels: the first is opened for
                // sending, the second for receiving.
                comms.Open(outgoing.Device, incoming.Device, 9600, 8, Parity.None);

                comms.Send(Encoding.ASCII.GetBytes("PING"), 4, "Ping");
                Assert.Equal("PING", ReadExactly(outgoingPeer, 4));
                // The pause gives any stray copy time to reach the incoming side before that side
                // is checked to be empty.
                Thread.Sleep(200);
                Assert.Equal(0, incomingPeer.BytesToRead);

                // ECHO is written on the outgoing channel first. Since Receive returns only PONG,
                // data arriving on the outgoing side never reaches the receive buffer.
                outgoingPeer.Write("ECHO");
                Thread.Sleep(200);
                incomingPeer.Write("PONG");
                Assert.Equal("PONG", Encoding.ASCII.GetString(comms.Receive(3000)));
                comms.Close();
                Assert.False(comms.IsOpen);
            }
            finally
            {
                comms.Dispose();
            }
        }
    }
}
