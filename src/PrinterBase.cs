/*
 * Gives printer classes one output path: PrintText makes the text ASCII-safe and raises
 * PrinterEvent with the purpose of the print, leaving actual output to the subscribers. When
 * nothing is subscribed, the text is dropped. Exceptions from the encoding step or from a handler
 * are wrapped in PTxCoreException, with the operator printer-error text as a prefix and the
 * original exception type name attached.
 */
using System;
using System.Text;

namespace TELNOVO.PaymentTransactionEngine
{
    /// <summary>
    /// Base class for printers.
    /// </summary>
    public class PrinterBase
    {
        public enum PrinterEventType
        {
            TestPattern,
            Statistics,
            Settlement,
            ReceiptMerchantCopy,
            ReceiptCustomerCopy,
            ReceiptReprint,
        };

        public event EventHandler<PrinterEventArgs> PrinterEvent;

        public PrinterBase()
        {
        }

        protected void PrintText(String text, PrinterEventType eventType)
        {
            try
            {
                if (PrinterEvent != null)
                {
                    // Encoding runs inside the try, so a null text, which fails in the foreach, is
                    // also wrapped as a printer error.
                    PrinterEvent(this, new PrinterEventArgs(EncodeText(text), eventType));
                }
            }
            catch (Exception ex)
            {
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.PRINTER_DELEGATE_ERROR) + ": " + ex.Message, ex.GetType().Name);
            }
        }

        // non-ASCII characters are written as numeric character references
        private string EncodeText(string text)
        {
            StringBuilder newString = new StringBuilder();

            foreach (char c in text)
            {
                // Example: 'é' (233) becomes "&#233;". The loop walks UTF-16 chars, so each half
                // of a surrogate pair is encoded separately.
                if (c > 127)
                {
                    // This character is too big for ASCII
                    string encodedValue = string.Format("&#{0};", (int)c);
                    newString.Append(encodedValue);
                }
                else
                    newString.Append(c);
            }

            return newString.ToString();
        }
    }
}
