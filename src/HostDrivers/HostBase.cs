/*
 * Serves as the base for host drivers. It holds the configuration, the shared tag store, the PIN
 * pad and the session keys a concrete driver works with. Transaction state moves through _tagsObj:
 * SetError writes TXN_STATUS, the title and status helpers read HOST_RESULT and
 * HOST_REVERSAL_TYPE, and GetReturnStatus turns both into one success flag. Validation helpers
 * throw a PTxCoreException after recording the error status. Outward communication goes through
 * four events, each raised only when a listener is attached. Session keys follow a save, replace,
 * then restore or load cycle.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using static TELNOVO.PaymentTransactionEngine.PTxCore;
using TELNOVO.PaymentTransactionEngine.PINPadDrivers;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers {
    public class HostBase : IDisposable {
        public event EventHandler<HostDriverCallbackEventArgs> HostDriverCallbackEvent;
        public event EventHandler<PrinterEventArgs> PrinterEvent;
        public event EventHandler<EventLogArgs> HostEventLog;
        public event EventHandler<TraceEventArgs> HostTraceEvent;

        /// <summary>
        /// Standard ASCII control bytes used for message framing and handshaking.
        /// </summary>
        public const byte STX = 0x02;
        public const byte ETX = 0x03;
        public const byte EOT = 0x04;
        public const byte ENQ = 0x05;
        public const byte ACK = 0x06;
        public const byte NAK = 0x15;
        public const byte SYN = 0x16;
        public const byte FS = 0x1C;
        public const byte GS = 0x1D;
        public const byte RS = 0x1E;

        protected enum AcquirerSslType {
            Optional,
            Required,
            None
        }

        /// <summary>
        /// Session key fields start as empty strings. Empty means there is no key to send to the
        /// PIN pad.
        /// </summary>
        protected string _terminalID = "";
        protected string _merchantID = "";
        protected string _macSessionKey = "";
        protected string _balSessionKey = "";
        protected string _pinSessionKey = "";
        /// <summary>
        /// Copies taken by SaveKeys. RestoreKeys rolls back to them, and LoadPINPadKeys compares
        /// against them to find changed keys.
        /// </summary>
        protected string _oldMacSessionKey = "";
        protected string _oldBalSessionKey = "";
        protected string _oldPinSessionKey = "";
        /// <summary>
        /// Defaults to Required when a derived driver does not set it.
        /// </summary>
        protected AcquirerSslType _sslType = AcquirerSslType.Required;

        protected IHostComms _hostConnection;
        protected IPINPad _pinpadObj;
        protected PTxCoreConfig _configObj;
        protected TagsObject _tagsObj;
        protected ReceiptBase _receiptObj;
        protected ReportsBase _reportsObj;
        protected TxnClass _transactionClass;
        protected TxnType _transactionType;
        protected ReversalType _reversalType;
        protected byte[] _savedHostRequest;
        protected byte[] _savedHostResponse;
        /// <summary>
        /// ValidateReversalData requires this to be non-null for a Pending reversal.
        /// </summary>
        protected byte[] _pendingReversalHostMessage;
        protected bool _open;
        public bool IsOpen {
            get { return _open; }
        }

        public HostBase(PTxCoreConfig config, TagsObject tagsObj, IPINPad pinpadObj) {
            _configObj = config;
            _tagsObj = tagsObj;
            _pinpadObj = pinpadObj;
            _terminalID = _configObj.Host.TerminalID;
            _merchantID = _configObj.Host.MerchantID;
            // Terminal and merchant IDs are copied once here, so later changes to the
            // configuration object are not picked up.
            _reversalType = ReversalType.None;
        }

        /// <summary>
        /// Releases nothing here; it is virtual so derived drivers can add cleanup.
        /// </summary>
        public virtual void Dispose() {
        }

        /// <summary>
        /// This class never assigns _receiptObj or _reportsObj. They must be set before either
        /// print method runs.
        /// </summary>
        public void PrintReceipt(PrinterBase.PrinterEventType receiptCopy) {
            _receiptObj.PrintReceipt(_tagsObj, receiptCopy);
        }

        public void PrintSettlementReport() {
            _reportsObj.PrintSettlementReport(_tagsObj);
        }

        /// <summary>
        /// Admin transactions are never treated as EMV. Otherwise only the chip-inserted and
        /// contactless entry methods count.
        /// </summary>
        protected bool IsEmv() {
            if (_transactionClass == TxnClass.Admin)
                return false;

            CardEntryMethod cardEntryMethod = (CardEntryMethod)_tagsObj.GetIntValue(TagsObject.Element.CARD_ENTRY_METHOD);
            if (cardEntryMethod == CardEntryMethod.EmvInserted || cardEntryMethod == CardEntryMethod.EmvContactless)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Logs the message as an error, stores the status in TXN_STATUS and returns the exception
        /// so the caller can write "throw SetError(...)". A non-zero status later makes
        /// GetReturnStatus return false.
        /// </summary>
        protected PTxCoreException SetError(TxnStatus txnStatus, PTxCoreException ex) {
            TriggerEventLog(EventLogArgs.Level.Level2, "Error: " + ex.Message, true);
            _tagsObj.SetIntValue(TagsObject.Element.TXN_STATUS, (int)txnStatus);
            return ex;
        }
        
        protected string GetHostTraceTitleSend() {
            return GetHostTraceTitleSend("");
        }

        /// <summary>
        /// Produces text such as "[CLASS-TYPE] Transmit Request " plus extraText, built from the
        /// upper-cased descriptions. When HOST_RESULT is Reversal, the reversal type from the tag
        /// store is inserted, as in "Transmit &lt;REVERSAL&gt; Request".
        /// </summary>
        protected string GetHostTraceTitleSend(string extraText) {
            string title = "[" + _transactionClass.ToDescription().ToUpper(System.Globalization.CultureInfo.InvariantCulture) +
                           "-" + _transactionType.ToDescription().ToUpper(System.Globalization.CultureInfo.InvariantCulture) + "] ";
            HostResult hostResult = (HostResult)_tagsObj.GetIntValue(TagsObject.Element.HOST_RESULT);
            ReversalType reversalType = (ReversalType)_tagsObj.GetIntValue(TagsObject.Element.HOST_REVERSAL_TYPE);
            if (hostResult == HostResult.Reversal) {
                return title + "Transmit " + reversalType.ToDescription().ToUpper(System.Globalization.CultureInfo.InvariantCulture) + " Request " + extraText;
            }
            else {
                return title + "Transmit Request " + extraText;
            }
        }

        protected string GetHostTraceTitleReceive() {
            return GetHostTraceTitleReceive("");
        }

        /// <summary>
        /// Mirrors GetHostTraceTitleSend for the response side, again choosing the reversal wording
        /// from the tag store rather than from _reversalType.
        /// </summary>
        protected string GetHostTraceTitleReceive(string extraText) {
            string title = "[" + _transactionClass.ToDescription().ToUpper(System.Globalization.CultureInfo.InvariantCulture) +
                           "-" + _transactionType.ToDescription().ToUpper(System.Globalization.CultureInfo.InvariantCulture) + "] ";
            HostResult hostResult = (HostResult)_tagsObj.GetIntValue(TagsObject.Element.HOST_RESULT);
            ReversalType reversalType = (ReversalType)_tagsObj.GetIntValue(TagsObject.Element.HOST_REVERSAL_TYPE);
            if (hostResult == HostResult.Reversal) {
                return title + "Receive " + reversalType.ToDescription().ToUpper(System.Globalization.CultureInfo.InvariantCulture) + " Response " + extraText;
            }
            else {
                return title + "Receive Response " + extraText;
            }
        }

        /// <summary>
        /// Unlike the trace titles, this uses the _reversalType field. A Pending reversal names
        /// only the reversal, other reversals add the transaction type in parentheses, and no
        /// reversal gives ": &lt;type&gt; Request".
        /// </summary>
        protected string GetEventLogTitleBuild() {
            string title = "";
            if (_reversalType == ReversalType.Pending) {
                title = ": " + _reversalType.ToDescription() + " Request";
            } else if (_reversalType != ReversalType.None) {
                title = ": " + _reversalType.ToDescription() + " (" +
                        _transactionType.ToDescription() + ") Request";
            } else {
                title = ": " + _transactionType.ToDescription() + " Request";
            }

            return title;
        }

        protected string GetEventLogTitleParse() {
            string title = ": ";
            if (_reversalType == ReversalType.Pending) {
                title += _reversalType.ToDescription() + " Response";
            } else if (_reversalType != ReversalType.None) {
                title += _reversalType.ToDescription() + " (" +
                    _transactionType.ToDescription() + ") Response";
            } else {
                title += _transactionType.ToDescription() + " Response";
            }

            return title;
        }

        /// <summary>
        /// True means a host answer was handled. Declines, reversals and admin outcomes count, but
        /// only when no error status was recorded. Any other HOST_RESULT returns false.
        /// </summary>
        protected bool GetReturnStatus() {
            if (_tagsObj.GetIntValue(TagsObject.Element.TXN_STATUS) != 0)
                return false;

            HostResult hostResult = (HostResult)_tagsObj.GetIntValue(TagsObject.Element.HOST_RESULT);
            switch (hostResult) {
                case HostResult.Reversal:
                case HostResult.Approved:
                case HostResult.ApprovedPartial:
                case HostResult.Declined:
                case HostResult.DeclinedAllowOtherInterface:
                case HostResult.AdminCompleted:
                case HostResult.AdminOutOfBalance:
                    return true;
            }

            return false;
        }

        protected bool ValidateConnectParameters() {
            return true;
        }

        /// <summary>
        /// Checks only that a void or completion refers to a compatible original type. For example,
        /// a Completion needs an original PreAuth. Transaction types not listed here pass
        /// unchecked.
        /// </summary>
        protected bool ValidateTransactionType() {
            TxnType originalTxnType = (TxnType)_tagsObj.GetIntValue(TagsObject.Element.ORIGINAL_TXN_TYPE);
            switch (_transactionType) {
            case TxnType.VoidPurchase:
                switch (originalTxnType) {
                case TxnType.Purchase:
                case TxnType.Completion:
                case TxnType.ForcePostPurchase:
                case TxnType.TelephoneAuthorizedPurchase:
                case TxnType.MailOrderTelephoneOrderPurchase:
                case TxnType.FloorLimitPurchase:
                break;
                default:
                    throw SetError(TxnStatus.HostMessageError, new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.TRANSACTION_VOID_PURCHASE_INVALID) + ": " + originalTxnType.ToDescription()));
                }

                break;
            case TxnType.VoidReturn:
                if (originalTxnType != TxnType.Return)
                    throw SetError(TxnStatus.HostMessageError, new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.TRANSACTION_VOID_RETURN_INVALID) + ": " + originalTxnType.ToDescription()));
                break;
            case TxnType.VoidPreAuth:
                if (originalTxnType != TxnType.PreAuth)
                    throw SetError(TxnStatus.HostMessageError, new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.TRANSACTION_VOID_PREAUTH_INVALID) + ": " + originalTxnType.ToDescription()));
                break;
            case TxnType.Completion:
                if (originalTxnType != TxnType.PreAuth)
                    throw SetError(TxnStatus.HostMessageError, new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.TRANSACTION_COMPLETION_INVALID) + ": " + originalTxnType.ToDescription()));
                break;
            }
            return true;
        }

        /// <summary>
        /// Only ChipError, ChipDecline, MerchantInitiated and Pending pass the first check; a
        /// Pending reversal also needs the stored host message.
        /// </summary>
        protected bool ValidateReversalData() {
            if (_reversalType != ReversalType.ChipError &&
                _reversalType != ReversalType.ChipDecline &&
                _reversalType != ReversalType.MerchantInitiated &&
                _reversalType != ReversalType.Pending) {
                throw SetError(TxnStatus.HostMessageError, new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.REVERSAL_TYPE_INVALID)));
            }

            // Admin transactions cannot be reversed, whatever the reversal type.
            if (_transactionClass == TxnClass.Admin) {
                throw SetError(TxnStatus.HostMessageError, new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.REVERSAL_CLASS_NOT_SUPPORTED)));
            }

            if (_reversalType == ReversalType.Pending && _pendingReversalHostMessage == null) {
                throw SetError(TxnStatus.HostMessageError, new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.REVERSAL_HOST_REVERSAL_PENDING)));
            }

            return true;
        }

        /// <summary>
        /// Passes a masked PAN, the card brand and the amount to the listener. The listener decides
        /// by setting AllowTxn on the same args object during the synchronous call.
        /// </summary>
        protected bool IsDuplicateTransactionAllowed() {
            // With no listener, a duplicate is refused.
            if (HostDriverCallbackEvent == null)
                return false;

            HostDriverCallbackEventArgs cbe = new HostDriverCallbackEventArgs(HostDriverCallbackEventArgs.CallbackType.DuplicateTxn,
                PciDss.MaskPan(_tagsObj.GetStringValue(TagsObject.Element.t5A_APP_PAN)),
                (CardBrand)_tagsObj.GetIntValue(TagsObject.Element.CARD_BRAND),
                _tagsObj.GetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT));
            HostDriverCallbackEvent(this, cbe);
            return cbe.AllowTxn;
        }

        protected bool IsPartialAuthAllowed() {
            // With no listener, a partial approval is accepted; this default is the opposite of
            // IsDuplicateTransactionAllowed.
            if (HostDriverCallbackEvent == null)
                return true;

            HostDriverCallbackEventArgs cbe = new HostDriverCallbackEventArgs(HostDriverCallbackEventArgs.CallbackType.PartialAuth,
                PciDss.MaskPan(_tagsObj.GetStringValue(TagsObject.Element.t5A_APP_PAN)),
                (CardBrand)_tagsObj.GetIntValue(TagsObject.Element.CARD_BRAND),
                _tagsObj.GetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT));
            HostDriverCallbackEvent(this, cbe);
            return cbe.AllowTxn;
        }

        protected void TriggerPrinterEvent(object sender, PrinterEventArgs e) {
            if (PrinterEvent != null)
                PrinterEvent(sender, e);
        }

        protected void TriggerEventLog(EventLogArgs.Level level, string text) {
            TriggerEventLog(level, text, false);
        }

        /// <summary>
        /// Empty text and a missing listener are both dropped without error.
        /// </summary>
        protected void TriggerEventLog(EventLogArgs.Level level, string text, bool error) {
            if (text == null || text.Length == 0 || HostEventLog == null)
                return;

            HostEventLog(this, new EventLogArgs(level, text, error));
        }

        protected void TriggerEventLog(EventLogArgs.Level level, List<string> textLines) {
            if (textLines == null || textLines.Count == 0 || HostEventLog == null)
                return;
            // Uses error = false, matching the single-string overload without the error flag.
            HostEventLog(this, new EventLogArgs(level, textLines, false));
        }

        protected void TriggerEventLog(EventLogArgs.Level level, List<string> textLines, bool error) {
            if (textLines == null || textLines.Count == 0 || HostEventLog == null)
                return;
            HostEventLog(this, new EventLogArgs(level, textLines, error));
        }

        protected void TriggerHostTraceEvent(TraceEventArgs.Mode mode, string traceText) {
            if (traceText == null || traceText.Length == 0 || HostTraceEvent == null)
                return;

            // Prefixes local time with milliseconds, for example "14:03:07.125: ", and ends the
            // text with a newline.
            HostTraceEvent(this, new TraceEventArgs(mode,
                String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:HH:mm:ss.fff}: ", DateTime.Now)
                + traceText + Environment.NewLine));
        }

        protected void TriggerHostTraceEvent(TraceEventArgs.Mode mode, byte[] traceBuffer, int traceBufferLength) {
            if (traceBuffer == null || traceBufferLength == 0 || HostTraceEvent == null)
                return;

            // Send data is marked "> " and receive data "< "; other modes get no marker.
            string prefix = "";
            if (mode == TraceEventArgs.Mode.Send) prefix = "> ";
            else if (mode == TraceEventArgs.Mode.Receive) prefix = "< ";
            HostTraceEvent(this, new TraceEventArgs(mode, B2Utilities.FormatHexTraceBuffer(prefix, traceBuffer, traceBufferLength)));
        }

        /// <summary>
        /// Only master/session key management keeps previous keys; under other schemes SaveKeys and
        /// RestoreKeys do nothing.
        /// </summary>
        protected void SaveKeys() {
            if (_configObj.Terminal.KeyManagement == KeyManagement.MasterSession) {
                _oldMacSessionKey = _macSessionKey;
                _oldPinSessionKey = _pinSessionKey;
                _oldBalSessionKey = _balSessionKey;
            }
        }

        protected void RestoreKeys() {
            if (_configObj.Terminal.KeyManagement == KeyManagement.MasterSession) {
                _macSessionKey = _oldMacSessionKey;
                _pinSessionKey = _oldPinSessionKey;
                _balSessionKey = _oldBalSessionKey;
            }
        }

        /// <summary>
        /// Returns true without touching the PIN pad when master/session keys are not in use. With
        /// loadNewKeysOnly, each key that equals its saved copy is blanked. If all three keys end
        /// up empty, nothing is sent. The call therefore only makes sense after SaveKeys has
        /// captured the keys that were in place before.
        /// </summary>
        protected bool LoadPINPadKeys(bool loadNewKeysOnly) {
            if (_configObj.Terminal.KeyManagement != KeyManagement.MasterSession)
                return true;

            string macKey = _macSessionKey;
            string pinKey = _pinSessionKey;
            string balKey = _balSessionKey;
            if (loadNewKeysOnly) {
                if (_macSessionKey == _oldMacSessionKey) macKey = "";
                if (_pinSessionKey == _oldPinSessionKey) pinKey = "";
                if (_balSessionKey == _oldBalSessionKey) balKey = "";
            }

            if (macKey.Length == 0 && pinKey.Length == 0 && balKey.Length == 0)
                return true;

            return _pinpadObj.LoadSessionKeys(macKey, pinKey, balKey);
        }

        /// <summary>
        /// Blocks the calling thread for the given time by waiting on an event that is never
        /// signalled; the using block disposes of the event afterwards.
        /// </summary>
        protected static void Sleep(int milliseconds) {
            using (AutoResetEvent autoResetEvent = new AutoResetEvent(false)) {
                autoResetEvent.WaitOne(milliseconds);
            }
        }
    }
}
