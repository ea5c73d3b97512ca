/*
 * Exception that records the class, method and source line of the code that constructed it, and
 * can append these, plus an optional exception type name, to its message for display.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace TELNOVO.PaymentTransactionEngine {

    public class PTxCoreException : System.Exception {

        private int _lineNumber;
        private string _className = "";
        private string _methodName = "";
        private string _exceptionType = "";

        public PTxCoreException(string errorMessage)
            : base(errorMessage) {

            HResult = -2147467259;
            // Frame 1 is the method that called this constructor, not the constructor itself; the
            // line number comes from debug symbols and is 0 when they are absent.
            StackFrame stackFrame = new StackFrame(1, true);
            _className = stackFrame.GetMethod().DeclaringType.Name;
            _methodName = stackFrame.GetMethod().Name;
            _lineNumber = stackFrame.GetFileLineNumber();
        }

        /// <summary>
        /// Used to wrap a caught exception by its type name, as the USB HID receive callback does;
        /// HResult stays at the base default here.
        /// </summary>
        public PTxCoreException(string errorMessage, string exceptionType) : base(errorMessage) {

            _exceptionType = exceptionType;
            StackFrame stackFrame = new StackFrame(1, true);
            _className = stackFrame.GetMethod().DeclaringType.Name;
            _methodName = stackFrame.GetMethod().Name;
            _lineNumber = stackFrame.GetFileLineNumber();
        }

        public string EnhancedMessage {
            get {
                if (_exceptionType.Length == 0) {
                    return (this.Message + Environment.NewLine + "[" + _className + " - " + _methodName + "() - Line " + _lineNumber + "]");
                }
                else {
                    return (this.Message + Environment.NewLine + "[" + _className + " - " + _methodName + "() - Line " + _lineNumber + " - " + _exceptionType + "]");
                }
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("MethodName", _methodName);
            info.AddValue("LineNumber", _lineNumber);
            info.AddValue("ExceptionType", _exceptionType);
        }
    }
}
