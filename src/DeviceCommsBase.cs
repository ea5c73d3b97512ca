/*
 * Provides the shared receive machinery for terminal links: a fixed 4096-byte buffer guarded by
 * one lock, and an array of auto-reset events indexed by DeviceCommWaitHandleEvent. Because of
 * that indexing, a subclass can block on WaitHandle.WaitAny and tell from the returned index which
 * condition fired. A timer sets the CommandTimeout event once a per-command interval elapses.
 * RemoveFromReceiveBuffer takes a handled message off the front of the buffer and signals
 * MessageReceived again while bytes remain. The trace helpers raise TraceEvent with timestamped
 * text or hex dumps only when a handler is attached.
 */
using System;
using System.Threading;
using System.Timers;
using System.Globalization;

namespace TELNOVO.PaymentTransactionEngine
{
    /// <summary>
    /// Used for communication with Payment Terminals that are connected either directly via a serial cable or Bluetooth.
    /// </summary>
    public class DeviceCommsBase : IDisposable
    {
        protected const int ReceiveBufferMax = 4096;
        /// <summary>
        /// The values double as indices into _deviceCommEvents and as WaitAny return values, so
        /// they must stay 0-based and contiguous. When several events are set at once, WaitAny
        /// returns the lowest index, so MessageReceived wins over Error, Cancel and CommandTimeout.
        /// </summary>
        protected enum DeviceCommWaitHandleEvent
        {
            MessageReceived = 0,
            Error = 1,
            Cancel = 2,
            CommandTimeout = 3,
        };

        /// <summary>
        /// Sized from the number of enum names (four), giving one event per value.
        /// </summary>
        protected AutoResetEvent[] _deviceCommEvents = new AutoResetEvent[Enum.GetNames(typeof(DeviceCommWaitHandleEvent)).Length];
        protected bool _isOpen;
        protected System.Timers.Timer _receiveTimer;
        protected object _commsLock = new object();
        protected byte[] _receiveBuffer;
        protected int _receiveBufferLength;
        /// <summary>
        /// Filled by subclass error paths before they signal Error, so the waiting thread can
        /// attach it as the inner exception.
        /// </summary>
        protected PTxCoreException _storedException;

        public class CommandTimeoutException : System.Exception
        {
            public CommandTimeoutException() { }
        }

        public class ReceiveCancelledException : System.Exception
        {
            public ReceiveCancelledException() { }
        }

        public class SystemTimeoutException : System.Exception
        {
            public SystemTimeoutException() { }
        }

        public class GeneralErrorException : System.Exception
        {
            public GeneralErrorException(String message) : base(message) { }
            public GeneralErrorException(String message, PTxCoreException inner) : base(message, inner) { }
        }

        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
        }

        /// <summary>
        /// Initializes the interface class.
        /// </summary>
        public DeviceCommsBase()
        {
            _storedException = null;

            // create the auto reset events
            foreach (DeviceCommWaitHandleEvent deviceCommEvent in Enum.GetValues(typeof(DeviceCommWaitHandleEvent)))
            {
                _deviceCommEvents[(int)deviceCommEvent] = new AutoResetEvent(false);
            }

            _receiveBuffer = new byte[ReceiveBufferMax];
            _receiveBufferLength = 0;

            _receiveTimer = new System.Timers.Timer();
            _receiveTimer.Elapsed += new ElapsedEventHandler(ReceiveTimeoutEventHandler);
            _receiveTimer.Enabled = false;
        }

        public virtual void Dispose()
        {
            if (_receiveTimer != null)
            {
                _receiveTimer.Dispose();
            }
        }

        /// <summary>
        /// If there is no user defined value, this will determine the value used.
        /// </summary>
        protected int GetSystemTimeoutValue()
        {
            // Converts seconds to milliseconds for WaitAny; for example, a SystemTimeout of 30
            // gives 30000.
            return PTxCoreProperties.SystemTimeout * 1000;
        }

        protected void StartReceiveTimer(Double interval)
        {
            // Clears a timeout signal left by an earlier timer that elapsed unobserved; without
            // this, the new wait could end at once with CommandTimeout.
            _deviceCommEvents[(int)DeviceCommWaitHandleEvent.CommandTimeout].Reset();
            _receiveTimer.Interval = interval;
            _receiveTimer.Start();
        }

        protected void StopReceiveTimer()
        {
            _receiveTimer.Stop();
        }

        private void ReceiveTimeoutEventHandler(Object obj, ElapsedEventArgs e)
        {
            // Disabling here makes the timer fire once, since a System.Timers.Timer repeats by
            // default.
            _receiveTimer.Enabled = false;
            _deviceCommEvents[(int)DeviceCommWaitHandleEvent.CommandTimeout].Set();

            System.Console.WriteLine(System.DateTime.Now.TimeOfDay + " DeviceCommsBase: ReceiveTimeoutEventHandler");
        }

        /// <summary>
        /// messageLength must not exceed _receiveBufferLength, or Array.Copy throws. Example: with
        /// 10 bytes buffered and messageLength 6, bytes 0..5 go to data, bytes 6..9 move to 0..3,
        /// the length becomes 4, and MessageReceived is set again.
        /// </summary>
        public virtual void RemoveFromReceiveBuffer(int messageLength, String traceLabel)
        {
            if (_receiveBufferLength == 0)
            {
                return;
            }

            OnTraceEvent(TraceEventArgs.Mode.Receive, traceLabel);

            Byte[] data = new Byte[messageLength];

            // Taken because the serial receive handler appends to the same buffer under this lock
            // on another thread.
            lock (_commsLock)
            {
                Array.Copy(_receiveBuffer, data, messageLength);
                Array.Copy(_receiveBuffer, messageLength, _receiveBuffer, 0, _receiveBufferLength - messageLength);
                _receiveBufferLength -= messageLength;
            }

            if (_receiveBufferLength > 0)
            {
                // there is still more data in the receive buffer than is left in the message
                // set the received event again so the message will be processed again
                _deviceCommEvents[(int)DeviceCommWaitHandleEvent.MessageReceived].Set();
            }

            OnTraceEvent(TraceEventArgs.Mode.Receive, data, data.Length);
        }

        protected void OnTraceEvent(TraceEventArgs.Mode mode, String traceText)
        {
            if (traceText != null && traceText.Length > 0 && TraceEvent != null)
            {
                // Lines look like "14:03:07.125: text" followed by a newline, with the time
                // formatted invariantly.
                TraceEvent(this, new TraceEventArgs(mode, String.Format(CultureInfo.InvariantCulture, "{0:HH:mm:ss.fff}: ", DateTime.Now) + traceText + System.Environment.NewLine));
            }
        }

        protected void OnTraceEvent(TraceEventArgs.Mode mode, Byte[] traceBuffer, int traceBufferLength)
        {
            if (traceBuffer != null && traceBufferLength != 0 && TraceEvent != null)
            {
                // Modes other than Send and Receive, such as Hidden, keep this empty prefix.
                String modeText = "";
                if (mode == TraceEventArgs.Mode.Send)
                {
                    modeText = "> ";
                }
                else if (mode == TraceEventArgs.Mode.Receive)
                {
                    modeText = "< ";
                }
                TraceEvent(this, new TraceEventArgs(mode, B2Utilities.FormatHexTraceBuffer(modeText, traceBuffer, traceBufferLength)));
            }
        }

        public event EventHandler<TraceEventArgs> TraceEvent;
    }
}
