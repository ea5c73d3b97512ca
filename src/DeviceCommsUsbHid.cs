using System;
using System.Threading;

namespace TELNOVO.PaymentTransactionEngine {
	internal class DeviceCommsUsbHid : DeviceCommsBase, IDeviceComms, IDisposable {
		private Win32UsbHid _win32UsbHid;
		// A read left pending by a timeout or cancel is kept, with its buffer, for the next Receive.
		private byte[] _recvBufferPtr;
		private bool _readPending;

		public DeviceCommsUsbHid() {
			_win32UsbHid = new Win32UsbHid();
		}

        public override void Dispose()
        {
            if (_win32UsbHid != null)
                _win32UsbHid.Dispose();

            base.Dispose();
        }

        /// <summary>
		/// <para>
		/// Opens a connection to the PINPad using the parameters supplied.
		/// The general idea is that Cancel() then Close() would be called to close the PINPad
        /// since we can't assume that it won't be in a state where it needs to be cancelled.
		/// </para>
		/// <list>
		/// <listheader>
		/// Each element in the array must be of the type and value as shown below:.
		/// </listheader>
		/// <item>
		/// params[0]	<term>int vendorId				*Required*			<description>VendorId of the USB Hid PINPad</description>
		/// </term>
		/// </item>
		/// <item>
		/// params[1]	<term>int productId				*Required*			<description>ProductId of the USB Hid PINPad</description>
		/// </term>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="openParameters">Params object with type and values shown above</param>
		public void Open(params Object[] openParameters) {
			// The parameters array is: 
            //  [0] - vendorId
            //  [1] - productId
            _isOpen = _win32UsbHid.Open((int)openParameters[0], (int)openParameters[1]);
            if (!_isOpen)
            {
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.USB_DEVICE_NOT_ATTACHED));
            }

			OnTraceEvent(TraceEventArgs.Mode.Hidden, "{Open}");
            System.Console.WriteLine(DateTime.Now.TimeOfDay + " DeviceCommsUsbHid: Open");
		}

		/// <summary>
		/// Closes the connection to the PINPad
		/// </summary>
		public void Close() {
			_win32UsbHid.Close();
            _isOpen = false;
            _readPending = false;
			OnTraceEvent(TraceEventArgs.Mode.Hidden, "{Close}");
            System.Console.WriteLine(DateTime.Now.TimeOfDay + " DeviceCommsUsbHid: Close");
        }

        /// <summary>
        /// Sets an event in the event array to tell the receive method to return
        /// and cancel the operation.
        /// </summary>
        public void Cancel()
        {
            // Wakes the WaitAny in Receive, which then throws ReceiveCancelledException.
            _deviceCommEvents[(int)DeviceCommWaitHandleEvent.Cancel].Set();
        }

        /// <summary>
        /// Sends data to the PINPad.
        /// </summary>
        /// <param name="data">Byte array of data to send</param>
        /// <param name="length">Len of data to send</param>
        /// <param name="traceLabel">Trace label</param>
        /// <returns></returns>
        public int Send(byte[] data, int length, String traceLabel)
        {
            OnTraceEvent(TraceEventArgs.Mode.Send, traceLabel);
            int bytesWritten = 0, chunkLength;
            byte[] sendBufferPtr;

            while (bytesWritten < length)
            {
                sendBufferPtr = new byte[_win32UsbHid.OutputReportByteLength];
                // Each output report is laid out as 0x02, then the chunk length, then up to report
                // length minus 2 data bytes. Unused bytes stay zero.
                sendBufferPtr[0] = 0x02;
                
                // A final chunk that exactly fills a report is not followed by a shorter one, even
                // though Receive treats only a short chunk as the end of a message.
                if ((length - bytesWritten) < (_win32UsbHid.OutputReportByteLength - 2))
                    chunkLength = length - bytesWritten;
                else
                    chunkLength = _win32UsbHid.OutputReportByteLength - 2;

                sendBufferPtr[1] = ((byte)chunkLength);
                Array.Copy(data, bytesWritten, sendBufferPtr, 2, chunkLength);
                
                _win32UsbHid.HidStream.Write(sendBufferPtr, 0, sendBufferPtr.Length);
                bytesWritten += chunkLength;
            }

            OnTraceEvent(TraceEventArgs.Mode.Send, data, length);
            System.Console.WriteLine(DateTime.Now.TimeOfDay + " DeviceCommsUsbHid: Send - " + length);
            return length;
        }

        /// <summary>
        /// Receives the response that the PINPad sends back.
        /// <para>
        /// This can respond to several different conditions.
        /// If a timeout occurs before the complete response from the PINPad this will throw a CommandTimeoutException.
        /// </para>
        /// </summary>
        public byte[] Receive(double timeout)
        {
            StopReceiveTimer();

            if (timeout > 0)
                StartReceiveTimer(timeout);

            // Discards bytes left over from any earlier response before reading a new one.
            ClearBuffer();
            while (true)
            {
                // A new read is started unless one is still pending, and WaitAny waits on the
                // event that the callback sets.
                if (!_readPending)
                {
                    _recvBufferPtr = new byte[_win32UsbHid.InputReportByteLength];
                    _win32UsbHid.HidStream.BeginRead(_recvBufferPtr, 0, _win32UsbHid.InputReportByteLength, new AsyncCallback(StreamReceiveDataListener), _recvBufferPtr);
                    _readPending = true;
                }
                byte[] recvBufferPtr = _recvBufferPtr;
                
                int waitHandleIndex = System.Threading.WaitHandle.WaitAny(_deviceCommEvents, GetSystemTimeoutValue());

                switch (waitHandleIndex)
                {
                    case (int)DeviceCommWaitHandleEvent.MessageReceived:
                        _readPending = false;
						// Byte 1 of each input report holds the number of data bytes that follow
						// from byte 2.
						int fieldLength = recvBufferPtr[1];
						
						// Buffer safety check
                        if ((_receiveBufferLength + fieldLength) >= ReceiveBufferMax)
                        {
                            ClearBuffer();
                            throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.RECEIVE_BUFFER_OVERRUN));
                        }

                        // Add data to the buffer
						Array.Copy(recvBufferPtr, 2, _receiveBuffer, _receiveBufferLength, fieldLength);
						_receiveBufferLength += fieldLength;

                        // Check and see whether this is the last packet
						if (fieldLength < _win32UsbHid.InputReportByteLength - 2) {
                            StopReceiveTimer();
                            byte[] recvBufferTrimmedPtr = new byte[_receiveBufferLength];
                            Array.Copy(_receiveBuffer, recvBufferTrimmedPtr, _receiveBufferLength);
                            return recvBufferTrimmedPtr;
                        }

                        // If we're here, we're neither done nor timed-out.
                        // More packets of the response are still to be read.
						break;
                    case (int)DeviceCommWaitHandleEvent.CommandTimeout:
                        StopReceiveTimer();
                        throw new CommandTimeoutException();
                    case (int)DeviceCommWaitHandleEvent.Cancel:
                        StopReceiveTimer();
                        throw new ReceiveCancelledException();
                    case (int)DeviceCommWaitHandleEvent.Error:
                        _readPending = false;
                        StopReceiveTimer();
                        throw new GeneralErrorException("DeviceCommsBluetooth Exception", _storedException);
                    case System.Threading.WaitHandle.WaitTimeout:
                        StopReceiveTimer();
                        throw new SystemTimeoutException();
                    default:
                        StopReceiveTimer();
                        throw new GeneralErrorException("DeviceCommsBluetooth Unhandled Condition");
				}
			}
        }

        /// <summary>
        /// Clears the receive buffer
        /// </summary>
        public void ClearBuffer()
        {
            Array.Clear(_receiveBuffer, 0, _receiveBuffer.Length);
            _receiveBufferLength = 0;
        }

        /// <summary>
		/// Callback function for the stream data being received.
		/// </summary>
		/// <param name="iar">IAsyncResult</param>
		private void StreamReceiveDataListener(IAsyncResult iar) {
            
			// The read can complete after Close, so a null stream means the result is dropped.
			if (_win32UsbHid.HidStream == null) return;

			try {
				// All we are doing here is setting the event.
				// The Receive method will pickup the
				// event and pass the data in and out of the buffer.
				if (_win32UsbHid.HidStream.EndRead(iar) > 0) _deviceCommEvents[(int)DeviceCommWaitHandleEvent.MessageReceived].Set();
                System.Console.WriteLine(DateTime.Now.TimeOfDay +" DeviceCommsUsbHid: StreamReceiveDataListener - " + _receiveBufferLength);
			}
			catch (Exception e) {
                System.Console.WriteLine(DateTime.Now.TimeOfDay + " StreamReceiveDataListener: StreamReceiveDataListener - exception");
                // The exception is stored so that Receive, on its own thread, can rethrow it as
                // GeneralErrorException.
                _storedException = new PTxCoreException("StreamReceiveDataListener Exception", e.GetType().Name);
                _deviceCommEvents[(int)DeviceCommWaitHandleEvent.Error].Set();
			}
		}
    }
}
