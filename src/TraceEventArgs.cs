/*
 * Carries one trace message and its display mode to event handlers; both can be set through the
 * constructor or later through the properties.
 */
using System;

namespace TELNOVO.PaymentTransactionEngine
{
    public class TraceEventArgs : EventArgs
    {
        public TraceEventArgs() { }

        public TraceEventArgs(Mode mode, string text)
        {
            _traceMode = mode;
            _traceText = text;
        }

        /// <summary>
        /// The parameterless constructor leaves TraceMode at Hidden, the first member, and
        /// TraceText null.
        /// </summary>
        public enum Mode
        {
            Hidden,
            Title,
            Send,
            Receive,
        }

        private Mode _traceMode;
        public Mode TraceMode
        {
            get { return _traceMode; }
            set { _traceMode = value; }
        }

        private string _traceText;
        public string TraceText
        {
            get { return _traceText; }
            set { _traceText = value; }
        }
    }
}
