/*
 * Carries device messages over a serial port. Open configures and opens the port and attaches its
 * data and error handlers, and Send writes under a lock. Receive only waits, because bytes are
 * gathered by the DataReceived handler. That handler appends into the inherited receive buffer
 * under the same lock and signals MessageReceived. Errors and overruns signal Error with a stored
 * exception. Bytes accumulate across events until ClearBuffer resets the length, so Receive
 * returns everything gathered since the last clear.
 */
using System;
using System.IO.Ports;
using System.Threading;  // for WaitHandle...

namespace TELNOVO.PaymentTransactionEngine
{
    public class DeviceCommsSerial : DeviceCommsBase, IDeviceComms
    {
        private SerialPort _serCommPort;

        public DeviceCommsSerial() : base()
        {
        }

        public override void Dispose()
        {
            if (_serCommPort != null) _serCommPort.Dispose();
            base.Dispose();
        }
        public virtual void Open(params object[] openParameters)
        {
            // Four parameters are required in this order: the port name string, the baud rate and
            // data bits as boxed Int32, and a Parity value.
            if (openParameters == null || openParameters.Length < 4)
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.NO_COMM_PORT_SELECTED));

            _serCommPort = new SerialPort();

            // The handlers are attached before the port opens, so data arriving right after
            // opening is handled.
            _serCommPort.DataReceived += CommPortReceiveDataEventHandler;
            _serCommPort.ErrorReceived += CommPortErrorReceivedEventHandler;

            _serCommPort.PortName = (String)openParameters[0];
            _serCommPort.BaudRate = (Int32)openParameters[1];
            _serCommPort.DataBits = (Int32)openParameters[2];
            _serCommPort.Parity = (Parity)openParameters[3];
         
            // SerialPort.Open itself throws for a missing or busy port, so the IsOpen check after
            // it is a second guard.
            _serCommPort.Open();
            _isOpen = _serCommPort.IsOpen;
            if (!_isOpen) throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.COULD_NOT_OPEN_COMM_PORT)); 
            OnTraceEvent(TraceEventArgs.Mode.Hidden, "{Open}");
        }

        public virtual void Close()
        {
            try
            {
                if (_serCommPort != null && _serCommPort.IsOpen)
                {
                    // Bytes pending in both driver buffers are dropped and the handlers detached
                    // before closing. Any failure is written to the console and not rethrown.
                    _serCommPort.DiscardInBuffer();
                    _serCommPort.DiscardOutBuffer();
                    _serCommPort.DataReceived -= CommPortReceiveDataEventHandler;
                    _serCommPort.ErrorReceived -= CommPortErrorReceivedEventHandler;
                    _serCommPort.Close();
                    _isOpen = false;
                    OnTraceEvent(TraceEventArgs.Mode.Hidden, "{Close}" );
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("SERIAL PORT CLOSE EXCEPTION: " + e.Message );
            }
        }

        public void Cancel()
        {
            _deviceCommEvents[(Int32)DeviceCommWaitHandleEvent.Cancel].Set();
        }

        public virtual Int32 Send(Byte[] data, Int32 length, String traceLabel)
        {
            OnTraceEvent(TraceEventArgs.Mode.Send, traceLabel);

            // This is the same lock the DataReceived handler holds while reading, so a write does
            // not run during that read loop.
            lock (_commsLock)
            {
                try
                {
                    _serCommPort.Write(data, 0, length);
                    OnTraceEvent(TraceEventArgs.Mode.Send, data, length);
                    return (length);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("SERIAL PORT SEND EXCEPTION: " + e.Message);
                    throw new PTxCoreException("DeviceCommsSerial Exception (SEND): " + e.Message, e.GetType().Name);
                }
            }
        }

        public virtual Byte[] Receive(double timeout)
        {
            StopReceiveTimer();
            if (timeout > 0) StartReceiveTimer(timeout);

            // Every case returns or throws, so the loop body runs once per call.
            while (true)
            {
                // No read is started here. The wait ends when a handler signals MessageReceived or
                // Error, or on the timer, Cancel or the system timeout.
                switch (WaitHandle.WaitAny(_deviceCommEvents, GetSystemTimeoutValue()))
                {
                    case (int)DeviceCommWaitHandleEvent.MessageReceived:
                        StopReceiveTimer();
                        // The copy holds the whole accumulated length, for example 20 bytes if two
                        // events added 12 and 8 since the last ClearBuffer.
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
                        throw new GeneralErrorException("DeviceCommsSerial Exception", _storedException);
                    case WaitHandle.WaitTimeout:
                        StopReceiveTimer();
                        throw new SystemTimeoutException();
                    default:
                        StopReceiveTimer();
                        throw new GeneralErrorException("DeviceCommsSerial Unhandled Condition");
                }
            }
        }

        public void ClearBuffer()
        {
            // Bytes still held by the driver are discarded, as well as those already gathered into
            // the shared buffer.
            _serCommPort.DiscardInBuffer();
            Array.Clear(_receiveBuffer, 0, _receiveBuffer.Length);
            _receiveBufferLength = 0;
        }

        private void CommPortErrorReceivedEventHandler(object sender, SerialErrorReceivedEventArgs e)
        {
            _storedException = new PTxCoreException("CommPortErrorReceivedEventHandler  - " + sender.ToString() + " - " + e.ToString());
            _deviceCommEvents[(Int32)DeviceCommWaitHandleEvent.Error].Set();
        }

        private void CommPortReceiveDataEventHandler(object sender, SerialDataReceivedEventArgs e)
        {
            // Events from another port, events after closing and Eof events are ignored; only
            // Chars events lead to reading.
            if ((SerialPort)sender != _serCommPort) return;
            if (_serCommPort.IsOpen == false) return;
            if (e.EventType != SerialData.Chars) return;

            lock (_commsLock)
            {
                while (_serCommPort.IsOpen && _serCommPort.BytesToRead > 0)
                {
                    // Once the length reaches ReceiveBufferMax no space is left, so the overrun is
                    // reported as an Error and reading stops with the remaining bytes left in the
                    // driver.
                    if (!(_receiveBufferLength < ReceiveBufferMax))
                    {
                        _storedException = new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.RECEIVE_BUFFER_OVERRUN));
                        _deviceCommEvents[(int)DeviceCommWaitHandleEvent.Error].Set();
                        break;
                    }
                    // Each read appends at the current length and asks only for the remaining
                    // space. With 10 bytes held and 6 returned, the length becomes 16 and the next
                    // read starts at offset 16.
                    _receiveBufferLength += _serCommPort.Read(_receiveBuffer, _receiveBufferLength, ReceiveBufferMax - _receiveBufferLength);
                    // The 50 ms pause lets further bytes arrive, so one event can gather a message
                    // that arrives in pieces.
                    Thread.Sleep(50);
                }

                //Set the ManualResetEvent so consumer can proceed
                if (_receiveBufferLength > 0) _deviceCommEvents[(Int32)DeviceCommWaitHandleEvent.MessageReceived].Set();
            }
        }
    }
}
