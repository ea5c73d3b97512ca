/*
 * Drives HostBase's shared rules through TestHost, a subclass that sets the protected transaction
 * fields and exposes protected methods, together with a DispatchProxy PIN pad that logs every
 * call. Host builds the common setup: master/session key management, an EMV-inserted Visa card
 * with an amount of 1250, and a credit purchase. Tests then change the class, type, reversal or
 * tags and check refusals, callbacks, return status, trace and event-log titles, and session-key
 * loading.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TELNOVO.PaymentTransactionEngine;
using TELNOVO.PaymentTransactionEngine.HostDrivers;
using TELNOVO.PaymentTransactionEngine.PINPadDrivers;
using Xunit;
using static TELNOVO.PaymentTransactionEngine.PTxCore;

namespace PTxCore.Tests
{
    /// <summary>A caller's PIN pad: records the calls it gets and answers true.</summary>
    public class RecordingPINPad : DispatchProxy
    {
        public List<string> Calls = new List<string>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // Records each call as Name(args) with the arguments joined by commas. Null or empty
            // arguments leave nothing between the commas, so (,PIN2,) means only the middle
            // argument had a value.
            Calls.Add(targetMethod.Name + "(" + string.Join(",", args ?? new object[0]) + ")");
            // Methods returning bool report success. All others get null, which a void method's
            // caller ignores.
            return targetMethod.ReturnType == typeof(bool) ? true : null;
        }
    }

    /// <summary>A driver as a caller writes one: it sets the fields a real driver sets.</summary>
    public class TestHost : HostBase
    {
        public TestHost(PTxCoreConfig config, TagsObject tags, IPINPad pinpad) : base(config, tags, pinpad) { }

        /// <summary>
        /// These three fields are what the validation and title methods below read, so each test
        /// sets them the way a driver would.
        /// </summary>
        public void Set(TxnClass txnClass, TxnType txnType, ReversalType reversalType = ReversalType.None)
        {
            _transactionClass = txnClass;
            _transactionType = txnType;
            _reversalType = reversalType;
        }

        /// <summary>
        /// Sets the three session keys that SaveKeys, RestoreKeys and LoadPINPadKeys work from.
        /// </summary>
        public void SetKeys(string mac, string pin, string bal) { _macSessionKey = mac; _pinSessionKey = pin; _balSessionKey = bal; }
        public bool DuplicateAllowed() => IsDuplicateTransactionAllowed();
        public bool PartialAllowed() => IsPartialAuthAllowed();
        public bool TransactionTypeValid() => ValidateTransactionType();
        public bool ReversalValid() => ValidateReversalData();
        public bool ReturnStatus() => GetReturnStatus();
        public bool Emv() => IsEmv();
        /// <summary>
        /// SetError receives the status and the exception and returns that same exception, as the
        /// test confirms by its message.
        /// </summary>
        public PTxCoreException Error(TxnStatus status, string text) => SetError(status, new PTxCoreException(text));
        public void Trace(TraceEventArgs.Mode mode, byte[] data) => TriggerHostTraceEvent(mode, data, data.Length);
        public void Trace(string text) => TriggerHostTraceEvent(TraceEventArgs.Mode.Title, text);
        public string[] Titles() => new[] { GetHostTraceTitleSend("x"), GetHostTraceTitleReceive(), GetEventLogTitleBuild(), GetEventLogTitleParse() };
        public void Save() => SaveKeys();
        public void Restore() => RestoreKeys();
        public bool LoadKeys(bool newOnly) => LoadPINPadKeys(newOnly);
    }

    public class HostBaseTests
    {
        private static TestHost Host(out TagsObject tags, out RecordingPINPad pinpad)
        {
            var config = PTxCoreRulesTests.Config();
            config.Terminal.KeyManagement = KeyManagement.MasterSession;
            tags = PTxCoreRulesTests.Tags(CardEntryMethod.EmvInserted, pan: "4111111111111111");
            tags.SetIntValue(TagsObject.Element.CARD_BRAND, (int)CardBrand.Visa);
            tags.SetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT, 1250);
            // The proxy is typed as IPINPad for the host but is a RecordingPINPad instance, so the
            // cast recovers it for reading Calls.
            IPINPad proxy = DispatchProxy.Create<IPINPad, RecordingPINPad>();
            pinpad = (RecordingPINPad)(object)proxy;
            var host = new TestHost(config, tags, proxy);
            host.Set(TxnClass.Credit, TxnType.Purchase);
            return host;
        }

        [Fact]
        public void DuplicateAndPartialCallbacksReachTheSubscriber()
        {
            var host = Host(out _, out _);
            // With no subscriber the host decides alone: duplicates are refused and partial
            // approvals accepted.
            Assert.False(host.DuplicateAllowed());
            Assert.True(host.PartialAllowed());

            var seen = new List<HostDriverCallbackEventArgs>();
            // The handler allows only the duplicate callback, so both results flip. The duplicate
            // check runs first and lands in seen[0], the partial one in seen[1].
            host.HostDriverCallbackEvent += (s, e) => { seen.Add(e); e.AllowTxn = e.Callback == HostDriverCallbackEventArgs.CallbackType.DuplicateTxn; };
            Assert.True(host.DuplicateAllowed());
            Assert.False(host.PartialAllowed());
            Assert.Equal(PciDss.MaskPan("4111111111111111"), seen[0].MaskedPan);
            // The twelve-digit run from the middle of the PAN must not appear in what the
            // subscriber gets.
            Assert.DoesNotContain("111111111111", seen[0].MaskedPan);
            Assert.Equal(CardBrand.Visa, seen[1].CardBrand);
            Assert.Equal(1250, seen[1].AuthAmount);
        }

        [Theory]
        [InlineData(TxnType.VoidPurchase, TxnType.Purchase, null)]
        [InlineData(TxnType.VoidPurchase, TxnType.FloorLimitPurchase, null)]
        [InlineData(TxnType.VoidPurchase, TxnType.Return, "Void purchase not supported")]
        [InlineData(TxnType.VoidReturn, TxnType.Return, null)]
        [InlineData(TxnType.VoidReturn, TxnType.Purchase, "Void return not supported")]
        [InlineData(TxnType.VoidPreAuth, TxnType.Completion, "Void preauth not supported")]
        [InlineData(TxnType.Completion, TxnType.PreAuth, null)]
        [InlineData(TxnType.Completion, TxnType.Purchase, "Adjust not supported")]
        [InlineData(TxnType.Return, TxnType.Return, null)]
        public void TransactionTypeMustSuitTheOriginal(TxnType type, TxnType original, string refusal)
        {
            var host = Host(out TagsObject tags, out _);
            host.Set(TxnClass.Credit, type);
            // The original transaction's type is read from ORIGINAL_TXN_TYPE. The rows accept a
            // void of a purchase or floor-limit purchase, a void of a return, and a completion of
            // a pre-auth.
            tags.SetIntValue(TagsObject.Element.ORIGINAL_TXN_TYPE, (int)original);
            if (refusal == null)
            {
                Assert.True(host.TransactionTypeValid());
                return;
            }
            var e = Assert.Throws<PTxCoreException>(() => host.TransactionTypeValid());
            Assert.StartsWith(refusal, e.Message);
            // A refusal also marks the transaction as HostMessageError in the tags.
            Assert.Equal((int)TxnStatus.HostMessageError, tags.GetIntValue(TagsObject.Element.TXN_STATUS));
        }

        [Theory]
        [InlineData(ReversalType.ChipError, TxnClass.Credit, null)]
        [InlineData(ReversalType.MerchantInitiated, TxnClass.Debit, null)]
        [InlineData(ReversalType.Timeout, TxnClass.Credit, "Reversal type not supported!")]
        [InlineData(ReversalType.ChipDecline, TxnClass.Admin, "Reversal class not supported by host!")]
        [InlineData(ReversalType.Pending, TxnClass.Credit, "Cannot send transaction until pending reversal has been resolved!")]
        public void ReversalDataRefusals(ReversalType reversal, TxnClass txnClass, string refusal)
        {
            var host = Host(out _, out _);
            // Timeout reversals, the admin class and a still-pending reversal are refused with
            // exactly these messages, while chip-error credit and merchant-initiated debit pass.
            host.Set(txnClass, TxnType.Purchase, reversal);
            if (refusal == null)
                Assert.True(host.ReversalValid());
            else
                Assert.Equal(refusal, Assert.Throws<PTxCoreException>(() => host.ReversalValid()).Message);
        }

        [Theory]
        [InlineData(0, HostResult.Approved, true)]
        [InlineData(0, HostResult.AdminOutOfBalance, true)]
        [InlineData(0, HostResult.ConnectionError, false)]
        [InlineData(0, HostResult.None, false)]
        [InlineData(18, HostResult.Approved, false)]
        public void ReturnStatusNeedsAnOkStatusAndAHostAnswer(int status, HostResult result, bool expected)
        {
            var host = Host(out TagsObject tags, out _);
            tags.SetIntValue(TagsObject.Element.TXN_STATUS, status);
            tags.SetIntValue(TagsObject.Element.HOST_RESULT, (int)result);
            // A true result needs a zero status and a real host answer. Approvals and admin
            // results count, but connection errors and None do not, and a nonzero status fails
            // even when approved.
            Assert.Equal(expected, host.ReturnStatus());
        }

        [Fact]
        public void EventLogTraceAndTitles()
        {
            var host = Host(out TagsObject tags, out _);
            var log = new List<EventLogArgs>();
            var trace = new List<string>();
            // This is sent before any subscriber exists, so it is dropped and trace[0] is the send
            // trace below.
            host.Trace("dropped, nobody listens");
            host.HostEventLog += (s, e) => log.Add(e);
            host.HostTraceEvent += (s, e) => trace.Add(e.TraceText);

            // SetError writes the status into TXN_STATUS and logs an error entry whose first line
            // is prefixed "Error: ".
            var error = host.Error(TxnStatus.HostTimeout, "no answer");
            host.Trace(TraceEventArgs.Mode.Send, new byte[] { 0x30, 0x32 });
            host.Trace("title");

            Assert.Equal("no answer", error.Message);
            Assert.Equal((int)TxnStatus.HostTimeout, tags.GetIntValue(TagsObject.Element.TXN_STATUS));
            Assert.True(log[0].Error);
            Assert.Equal("Error: no answer", log[0].EventText[0]);
            Assert.StartsWith("> 0001-0002   30 32", trace[0]);
            Assert.EndsWith(": title" + Environment.NewLine, trace[1]);
            // EMV entry counts for a credit purchase but not for an admin settlement.
            Assert.True(host.Emv());
            host.Set(TxnClass.Admin, TxnType.Settlement);
            Assert.False(host.Emv());

            host.Set(TxnClass.Credit, TxnType.Purchase);
            // Titles put the class and type in brackets. The send title appends its argument, and
            // the receive title has nothing after it.
            Assert.Equal(new[] { "[CREDIT-PURCHASE] Transmit Request x", "[CREDIT-PURCHASE] Receive Response ", ": Purchase Request", ": Purchase Response" }, host.Titles());
            // Trace titles take the reversal kind from HOST_RESULT and HOST_REVERSAL_TYPE in the
            // tags, while event-log titles use the host's own reversal type. That is why one shows
            // TIMEOUT REVERSAL and the other Chip Error.
            tags.SetIntValue(TagsObject.Element.HOST_RESULT, (int)HostResult.Reversal);
            tags.SetIntValue(TagsObject.Element.HOST_REVERSAL_TYPE, (int)ReversalType.Timeout);
            host.Set(TxnClass.Credit, TxnType.Purchase, ReversalType.ChipError);
            Assert.Equal(new[] { "[CREDIT-PURCHASE] Transmit TIMEOUT REVERSAL Request x", "[CREDIT-PURCHASE] Receive TIMEOUT REVERSAL Response ", ": Chip Error Reversal (Purchase) Request", ": Chip Error Reversal (Purchase) Response" }, host.Titles());
            host.Set(TxnClass.Credit, TxnType.Purchase, ReversalType.Pending);
            // A pending reversal replaces the transaction type in the event-log title.
            Assert.Equal(": Pending Reversal Request", host.Titles()[2]);
        }

        [Fact]
        public void SessionKeysAreSavedRestoredAndLoadedIntoTheCallersPINPad()
        {
            var host = Host(out _, out RecordingPINPad pinpad);
            host.SetKeys("MAC1", "PIN1", "BAL1");
            // Save records the current keys, so LoadKeys(true) with nothing changed makes no PIN
            // pad call.
            host.Save();
            Assert.True(host.LoadKeys(true));
            Assert.Empty(pinpad.Calls);

            host.SetKeys("MAC1", "PIN2", "BAL1");
            // Only the changed PIN key is passed, and the unchanged MAC and balance keys are left
            // blank in the call.
            Assert.True(host.LoadKeys(true));
            Assert.Equal("LoadSessionKeys(,PIN2,)", pinpad.Calls[0]);

            host.Restore();
            // Restore brings back the saved keys, and LoadKeys(false) sends all three, changed or
            // not.
            Assert.True(host.LoadKeys(false));
            Assert.Equal("LoadSessionKeys(MAC1,PIN1,BAL1)", pinpad.Calls[1]);
        }
    }
}
