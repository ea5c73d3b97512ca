/*
 * Carries device messages over a TCP connection. Open connects to a host and port, and Send writes
 * synchronously to the connection's network stream. Receive starts one asynchronous read, then
 * blocks on the inherited event array until the read callback, a timer, Cancel, an error or the
 * system timeout signals. The callback and Receive share the inherited receive buffer and its
 * length. Open must succeed before Send or Receive, because both use the stream it creates.
 */
using System;
using System.Net.Sockets;
using System.Threading;  // for WaitHandle...

namespace TELNOVO.PaymentTransactionEngine
{
    public class DeviceCommsEthernet : DeviceCommsBase, IDeviceComms
    {
        private TcpClient _tcpSocket;
        private NetworkStream _clientStream;

        public DeviceCommsEthernet() : base()
        {
        }

        public override void Dispose()
        {
            if (_clientStream != null) _clientStream.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Create a TcpClient from the specified hostname and port, and open the stream for use...
        /// </summary>
        public void Open(params object[] openParameters)
        {
            // The TcpClient constructor resolves the host and connects before returning, so
            // connection failures surface here as exceptions rather than through the Connected
            // check. The casts need a string host and a boxed Int32 port; a boxed long fails with
            // InvalidCastException.
            _tcpSocket = new TcpClient((string)openParameters[0], (Int32)openParameters[1]);
            _clientStream = _tcpSocket.GetStream();

            _isOpen = _tcpSocket.Connected;
            if (!_isOpen) throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.COULD_NOT_OPEN_SOCKET));
            OnTraceEvent(TraceEventArgs.Mode.Hidden, "{Open}");
        }

        /// <summary>
        /// Close the stream, close the TCPClient instance.
        /// </summary>
        public void Close()
        {
            if (_clientStream != null) _clientStream.Close();
            if ((_tcpSocket != null) && (_tcpSocket.Connected)) _tcpSocket.Close();
            _isOpen = false;
            OnTraceEvent(TraceEventArgs.Mode.Hidden, "{Close}");
        }

        public void Cancel()
        {
            _deviceCommEvents[(Int32)DeviceCommWaitHandleEvent.Cancel].Set();
        }

        /// <summary>
        /// Send bytes onto the network stream to the default endpoint...
        /// </summary>
        public virtual Int32 Send(Byte[] data, Int32 length, String traceLabel)
        {
            OnTraceEvent(TraceEventArgs.Mode.Send, traceLabel);

            try
            {
                _clientStream.Write(data, 0, length);
                OnTraceEvent(TraceEventArgs.Mode.Send, data, length);
            }
            catch (System.IO.IOException e)
            {
                // Only IOException is wrapped; other failures from Write pass through unchanged.
                throw new PTxCoreException("DeviceCommsEthernet Exception (SEND): " + e.Message, e.GetType().Name);
            }
            return length;
        }

        /// <summary>
        /// Receive bytes from the network stream...
        /// Note:
        ///   ClientStreamReceiveDataListener: This method will be called (SET) if a Response is received.
        /// </summary>
        public virtual Byte[] Receive(double timeout)
        {
            // Any timer left from an earlier call is stopped first, and a timeout of zero or less
            // leaves only the system timeout to end the wait.
            StopReceiveTimer();
            if (timeout > 0) StartReceiveTimer(timeout);

            _clientStream.BeginRead(_receiveBuffer, 0, ReceiveBufferMax, ClientStreamReceiveDataListener, _receiveBuffer);

            // WaitAny returns the array index of the signalled event, so the enum values double as
            // indices into _deviceCommEvents.
            switch (WaitHandle.WaitAny(_deviceCommEvents, GetSystemTimeoutValue()))
            {
                case (int)DeviceCommWaitHandleEvent.MessageReceived:
                    StopReceiveTimer();
                    // The copy gives the caller an array exactly as long as the last read, for
                    // example 12 bytes out of the larger shared buffer.
                    Byte[] _activeReceiveBuffer = new Byte[_receiveBufferLength];
                    Array.Copy(_receiveBuffer, _activeReceiveBuffer, _receiveBufferLength);
                    return _activeReceiveBuffer;
                case (int)DeviceCommWaitHandleEvent.CommandTimeout:
                    StopReceiveTimer();
                    throw new CommandTimeoutException();
                case (int)DeviceCommWaitHandleEvent.Cancel:
                    StopReceiveTimer();
                    throw new ReceiveCancelledException();
                case (int)DeviceCommWaitHandleEvent.Error:
                    StopReceiveTimer();
                    throw new GeneralErrorException("DeviceCommsEthernet Exception", _storedException);
                case WaitHandle.WaitTimeout:
                    StopReceiveTimer();
                    throw new SystemTimeoutException();
                default:
                    StopReceiveTimer();
                    throw new GeneralErrorException("DeviceCommsEthernet Unhandled Condition");
            }
        }

        public void ClearBuffer()
        {
            Array.Clear(_receiveBuffer, 0, _receiveBuffer.Length);
            _receiveBufferLength = 0;
        }

        private void ClientStreamReceiveDataListener(IAsyncResult iar)
        {
            // A stream already closed by Close sets no event, so a pending Receive then ends
            // through its timer, Cancel or the system timeout.
            if (_clientStream == null || _clientStream.CanRead == false) return;

            try
            {
                // EndRead replaces the length rather than adding to it, so each Receive sees only
                // its own read. A result of 0 sets no event.
                _receiveBufferLength = _clientStream.EndRead(iar);

                if (_receiveBufferLength > 0)
                {
                    _deviceCommEvents[(int)DeviceCommWaitHandleEvent.MessageReceived].Set();
                }
            }
            catch (Exception e)
            {
                // The exception is kept so that Receive can attach it to the error it throws for
                // the Error event.
                _storedException = new PTxCoreException("ClientStreamReceiveDataListener exception:" + e.ToString());
                _deviceCommEvents[(int)DeviceCommWaitHandleEvent.Error].Set();
            }
        }
    }
}
