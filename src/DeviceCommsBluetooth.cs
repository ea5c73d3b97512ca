/*
 * Drives a terminal over two serial ports, writing on the outgoing one and reading on the incoming
 * one, and reuses the base buffer and wait events. Open configures both ports from one positional
 * array, with baud rate, data bits and parity shared between them. DataReceived on the incoming
 * port appends bytes to the shared buffer and signals MessageReceived; ErrorReceived stores an
 * exception and signals Error. Receive blocks on those events and returns a copy of everything
 * buffered; the caller removes a consumed message with RemoveFromReceiveBuffer. Cancel may be
 * called from another thread to end a pending Receive.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Timers;

namespace TELNOVO.PaymentTransactionEngine
{
    /// <summary>
    /// Used for communication with Payment Terminals that are connected either directly via a serial cable or Bluetooth.
    /// </summary>
    internal class DeviceCommsBluetooth : DeviceCommsBase, IDeviceComms, IDisposable
    {
        private SerialPort _outgoingCommPort;
        private SerialPort _incomingCommPort;

        public override void Dispose()
        {
            if (_incomingCommPort != null)
            {
                _incomingCommPort.Dispose();
            }

            if (_outgoingCommPort != null)
            {
                _outgoingCommPort.Dispose();
            }

            base.Dispose();
        }

        /// <summary>
        /// OpenParameters
        /// openParameters[0] = OutgoingPortName
        /// openParameters[1] = IncomingPortName
        /// openParameters[2] = BaudRate
        /// openParameters[3] = DataBits
        /// openParameters[4] = Parity
        /// </summary>
        public void Open(params object[] openParameters)
        {
            // Fewer than five items is reported as no port being selected. The casts below throw
            // InvalidCastException unless the items are boxed String, Int32 and Parity values.
            if (openParameters == null || openParameters.Length < 5)                
            {
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.NO_COMM_PORT_SELECTED));
            }

            //Incoming Port-------------------------
            _incomingCommPort = new SerialPort();
            // Both ports get these handlers, but the data handler drops events from any sender
            // other than the incoming port.
            _incomingCommPort.DataReceived += new SerialDataReceivedEventHandler(CommPortReceiveDataEventHandler);
            _incomingCommPort.ErrorReceived += new SerialErrorReceivedEventHandler(CommPortErrorReceivedEventHandler);
            _incomingCommPort.PortName = (String)openParameters[1];
            _incomingCommPort.BaudRate = (Int32)openParameters[2];
            _incomingCommPort.DataBits = (Int32)openParameters[3];
            _incomingCommPort.Parity = (Parity)openParameters[4];
            _incomingCommPort.Open();
            // _isOpen ends up reflecting whichever port was opened last; Close checks each port
            // separately.
            _isOpen = _incomingCommPort.IsOpen;
            if (!_isOpen)
            {
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.COULD_NOT_OPEN_COMM_PORT));
            }

            //Outgoing Port--------------------------
            _outgoingCommPort = new SerialPort();
            // This data handler is attached but never acts, because its sender check rejects the
            // outgoing port.
            _outgoingCommPort.DataReceived += new SerialDataReceivedEventHandler(CommPortReceiveDataEventHandler);
            _outgoingCommPort.ErrorReceived += new SerialErrorReceivedEventHandler(CommPortErrorReceivedEventHandler);
            _outgoingCommPort.PortName = (String)openParameters[0];
            _outgoingCommPort.BaudRate = (Int32)openParameters[2];
            _outgoingCommPort.DataBits = (Int32)openParameters[3];
            _outgoingCommPort.Parity = (Parity)openParameters[4];
            _outgoingCommPort.Open();
            _isOpen = _outgoingCommPort.IsOpen;
            if (!_isOpen)
            {
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.COULD_NOT_OPEN_COMM_PORT));
            }

            OnTraceEvent(TraceEventArgs.Mode.Hidden, "{Open}");

            System.Console.WriteLine(System.DateTime.Now.TimeOfDay + " DeviceCommsBluetooth: Open");

        }

        /// <summary>
        /// Each port is emptied, unhooked and closed only if it is open. Any exception is caught
        /// and logged instead of propagating; when that happens, _isOpen is not cleared and the
        /// Close trace is not raised.
        /// </summary>
        public void Close()
        {
            try
            {
                //Close Incoming
                if (_incomingCommPort != null)
                {
                    if (_incomingCommPort.IsOpen)
                    {
                        _incomingCommPort.DiscardInBuffer();
                        _incomingCommPort.DiscardOutBuffer();

                        // Removing a new delegate instance still detaches the handler, because
                        // delegate equality compares target and method.
                        _incomingCommPort.DataReceived -= new SerialDataReceivedEventHandler(CommPortReceiveDataEventHandler);
                        _incomingCommPort.ErrorReceived -= new SerialErrorReceivedEventHandler(CommPortErrorReceivedEventHandler);

                        _incomingCommPort.Close();
                    }
                }

                //Close Outgoing
                if (_outgoingCommPort != null)
                {
                    if (_outgoingCommPort.IsOpen)
                    {
                        _outgoingCommPort.DiscardInBuffer();
                        _outgoingCommPort.DiscardOutBuffer();

                        _outgoingCommPort.DataReceived -= new SerialDataReceivedEventHandler(CommPortReceiveDataEventHandler);
                        _outgoingCommPort.ErrorReceived -= new SerialErrorReceivedEventHandler(CommPortErrorReceivedEventHandler);

                        _outgoingCommPort.Close();
                    }
                }

                _isOpen = false;
                OnTraceEvent(TraceEventArgs.Mode.Hidden, "{Close}");

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("SERIAL PORT CLOSE EXCEPTION: " + ex.Message);
            }

            System.Console.WriteLine(System.DateTime.Now.TimeOfDay + " DeviceCommsBluetooth: Close");

        }

        public void Cancel()
        {
            // The signal stays set until a wait consumes it, so a Cancel that arrives before
            // Receive makes the next Receive throw ReceiveCancelledException, unless
            // MessageReceived is also set.
            _deviceCommEvents[(int)DeviceCommWaitHandleEvent.Cancel].Set();
        }

        /// <summary>
        /// Returns the length it was given; it does not count the bytes actually sent.
        /// </summary>
        public int Send(byte[] data,int length, string traceLabel)
        {
            OnTraceEvent(TraceEventArgs.Mode.Send, traceLabel);

            //Outgoing Transaction Data-----------
            _outgoingCommPort.Write(data, 0, length);

            OnTraceEvent(TraceEventArgs.Mode.Send, data, length);

            System.Console.WriteLine(System.DateTime.Now.TimeOfDay + " DeviceCommsBluetooth: Send - " + length + "");


            return length;


        }

        public byte[] Receive(Double timeout)
        {
            // Stops any timer left from a previous call. A timeout of zero or less leaves only the
            // system timeout in force.
            StopReceiveTimer();
            if (timeout > 0)
            {
                StartReceiveTimer(timeout);
            }

            // Example: with timeout 5000 and SystemTimeout 30, a CommandTimeoutException comes
            // after 5 s unless data arrives first. With timeout 0, a SystemTimeoutException comes
            // after 30 s.
            switch (WaitHandle.WaitAny(_deviceCommEvents, GetSystemTimeoutValue()))
            {
                case (int)DeviceCommWaitHandleEvent.MessageReceived:
                    StopReceiveTimer();
                    // Copies the whole buffer without removing anything, so a repeated Receive
                    // returns the same bytes plus any new ones until RemoveFromReceiveBuffer or
                    // ClearBuffer runs.
                    Byte[] receiveBuffer = new Byte[_receiveBufferLength];
                    Array.Copy(_receiveBuffer, receiveBuffer, _receiveBufferLength);
                    return receiveBuffer;

                case (int)DeviceCommWaitHandleEvent.CommandTimeout:
                    StopReceiveTimer();
                    throw new CommandTimeoutException();

                case (int)DeviceCommWaitHandleEvent.Cancel:
                    StopReceiveTimer();
                    throw new ReceiveCancelledException();

                case (int)DeviceCommWaitHandleEvent.Error:
                    StopReceiveTimer();
                    // The inner exception is whatever the error handler or the overrun check
                    // stored last.
                    throw new GeneralErrorException("DeviceCommsBluetooth Exception", _storedException);

                case WaitHandle.WaitTimeout:
                    StopReceiveTimer();
                    throw new SystemTimeoutException();
                default:
                    StopReceiveTimer();
                    throw new GeneralErrorException("DeviceCommsBluetooth Unhandled Condition");
            }
        }

        /// <summary>
        /// Discards both the driver's pending input and the local buffer. A MessageReceived signal
        /// that is already set is not reset, so the next Receive can return an empty array.
        /// </summary>
        public void ClearBuffer()
        {
            _incomingCommPort.DiscardInBuffer();
            Array.Clear(_receiveBuffer, 0, _receiveBuffer.Length);
            _receiveBufferLength = 0;
        }

        private void CommPortErrorReceivedEventHandler(Object sender, SerialErrorReceivedEventArgs e)
        {
            System.Console.WriteLine(System.DateTime.Now.TimeOfDay + " DeviceCommsBluetooth: CommPortErrorReceivedEventHandler  - " + sender.ToString() + e.ToString());
            // Stored before Error is set, so the woken Receive sees it.
            _storedException = new PTxCoreException("CommPortErrorReceivedEventHandler  - " + sender.ToString() + " - " + e.ToString());
            _deviceCommEvents[(int)DeviceCommWaitHandleEvent.Error].Set();
        }

        private void CommPortReceiveDataEventHandler(Object sender, SerialDataReceivedEventArgs e)
        {
            // Acts only on character events from the open incoming port; Eof events and events
            // from the outgoing port are ignored.
            if ((SerialPort)sender != _incomingCommPort || !_incomingCommPort.IsOpen || e.EventType != System.IO.Ports.SerialData.Chars)
            {
                return;
            }

            lock (_commsLock)
            {
                // Reads repeatedly, sleeping 75 ms between reads, so bytes of the same message
                // that are still arriving are gathered before one signal goes out; the loop ends
                // when no new byte arrives during a sleep.
                while (_incomingCommPort.IsOpen && _incomingCommPort.BytesToRead > 0)
                {
                    // make sure the loop has done a sleep before checking
                    //   for a buffer overflow (see below for contents)
                    if (_receiveBufferLength >= ReceiveBufferMax)
                    {
                        System.Console.WriteLine(System.DateTime.Now.TimeOfDay + " DeviceCommsBluetooth: CommPortReceiveDataEventHandler - Buffer Overrun Condition");
                        _storedException = new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.RECEIVE_BUFFER_OVERRUN));
                        _deviceCommEvents[(int)DeviceCommWaitHandleEvent.Error].Set();
                        break;
                    }

                    // Reads no more than the free space; for example, with 4000 bytes buffered, at
                    // most 96 are read.
                    _receiveBufferLength += _incomingCommPort.Read(_receiveBuffer, _receiveBufferLength, ReceiveBufferMax - _receiveBufferLength);

                    System.Console.WriteLine(System.DateTime.Now.TimeOfDay + " DeviceCommsBluetooth: CommPortReceiveDataEventHandler - " + _receiveBufferLength);
                    
                    Thread.Sleep(75);
                }

                // concern about a read event where the message length is more than 
                // 2 characters longer than the buffer can hold.
                //    (EP551 with split sent card data)
                // calling this method only after the loop resolves this 
                //    by letting the loop continue reading, while this
                //    method sleeps
                if (_receiveBufferLength > 0)
                {
                    // A single signal for the whole burst gathered by the loop.
                    _deviceCommEvents[(int)DeviceCommWaitHandleEvent.MessageReceived].Set();
                }
            }
        }


    }
}
