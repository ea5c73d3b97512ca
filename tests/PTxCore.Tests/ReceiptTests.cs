/*
 * Checks receipt and settlement-report printing by building a TagsObject for a transaction,
 * passing it to ReceiptBase or ReportsBase, and capturing the text those classes raise through
 * PrinterEvent. ApprovedEmvPurchase supplies a baseline approved chip purchase, and most tests
 * change a few tags on it. Print attaches a handler that checks the event type and keeps the text.
 * The text is HTML-like markup checked by substring, so the tests pin exact fragments such as
 * table cells, headings and centred lines. TransactionDataTests also reuses ApprovedEmvPurchase as
 * its sample transaction.
 */
using System;
using TELNOVO.PaymentTransactionEngine;
using TELNOVO.PaymentTransactionEngine.HostDrivers;
using Xunit;
using static TELNOVO.PaymentTransactionEngine.PTxCore;

namespace PTxCore.Tests
{
    public class ReceiptTests
    {
        /// <summary>
        /// Builds the baseline approved chip purchase. The shared helper sets entry method, PAN,
        /// AID and class, and the lines below fill each further field the receipt prints.
        /// AUTHORIZATION_AMOUNT is in minor units, so 1250 prints as $12.50.
        /// </summary>
        internal static TagsObject ApprovedEmvPurchase()
        {
            var tags = PTxCoreRulesTests.Tags(CardEntryMethod.EmvInserted, pan: "4111111111111111", aid: "A0000000031010", txnClass: TxnClass.Credit);
            tags.SetStringValue(TagsObject.Element.t5F24_EXPIRY_DATE, "2912");
            tags.SetIntValue(TagsObject.Element.TXN_OUTCOME, (int)TxnOutcome.ApprovedOnline);
            tags.SetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT, 1250);
            tags.SetStringValue(TagsObject.Element.t89_APPROVAL_CODE, "123456");
            tags.SetStringValue(TagsObject.Element.t95_TVR, "0000008000");
            tags.SetStringValue(TagsObject.Element.t9B_TSI, "E800");
            tags.SetStringValue(TagsObject.Element.t9F36_ATC, "0001");
            tags.SetStringValue(TagsObject.Element.t9F26_CRYPTOGRAM, "1122334455667788");
            tags.SetStringValue(TagsObject.Element.t50_APP_LABEL, "VISA CREDIT");
            tags.SetStringValue(TagsObject.Element.t9F34_CVM, "420300");
            tags.SetStringValue(TagsObject.Element.t9A_TRANSACTION_DATE, "261213");
            tags.SetStringValue(TagsObject.Element.t9F21_TRANSACTION_TIME, "101500");
            return tags;
        }

        /// <summary>
        /// Returns the text of the last PrinterEvent, or null if none was raised. The assert inside
        /// the handler fails the test when the receipt raises a different event type than the copy
        /// asked for. The config passed in is modified, because TrailerLine1 is always overwritten.
        /// </summary>
        internal static string Print(TagsObject tags, PrinterBase.PrinterEventType copy, PTxCoreConfig config = null)
        {
            config ??= PTxCoreRulesTests.Config();
            // A known trailer lets the tests check that it prints on the customer copy and not on
            // the merchant copy.
            config.Receipt.TrailerLine1 = "Thank You";
            string printed = null;
            var receipt = new ReceiptBase(config);
            // The handler must be attached before PrintReceipt. The method returns printed
            // straight after that call, so it relies on the event being raised during the call.
            receipt.PrinterEvent += (s, e) => { Assert.Equal(copy, e.EventType); printed = e.Text; };
            receipt.PrintReceipt(tags, copy);
            return printed;
        }

        [Fact]
        public void ApprovedEmvPurchaseMerchantCopy()
        {
            string text = Print(ApprovedEmvPurchase(), PrinterBase.PrinterEventType.ReceiptMerchantCopy);

            Assert.Contains("<b>VISA CREDIT</b>", text);
            Assert.Contains("A0000000031010", text);
            // The merchant copy keeps the first six and last four PAN digits with six stars
            // between them, splits the four-digit expiry into two pairs, and ends the cell with C
            // for chip entry.
            Assert.Contains("411111******1111</td><td align=\"right\">EXP: 29/12 C", text);
            Assert.Contains("TVR: 0000008000  TSI: E800", text);
            Assert.Contains("ATC: 0001  AC: 1122334455667788", text);
            // Worked amount: 1250 minor units divided by 100 gives $12.50 under the USD heading.
            Assert.Contains("<h2>TOTAL USD</h2></td><td align=\"right\"><h2>$12.50</h2>", text);
            Assert.Contains("APPROVED 123456", text);
            Assert.Contains("VERIFIED BY PIN", text);
            Assert.Contains("RESPONSE CODE", text);
            Assert.Contains("26/12/13", text);
            Assert.Contains("MERCHANT COPY", text);
            // The trailer set in Print must not appear on the merchant copy.
            Assert.DoesNotContain("Thank You", text);
        }

        [Fact]
        public void CustomerCopyShowsTheLastFourDigitsAndTheTrailer()
        {
            string text = Print(ApprovedEmvPurchase(), PrinterBase.PrinterEventType.ReceiptCustomerCopy);

            // The customer copy keeps only the last four digits behind twelve stars and stars out
            // the expiry as well.
            Assert.Contains("************1111</td><td align=\"right\">EXP: **/** C", text);
            Assert.DoesNotContain("411111", text);
            Assert.DoesNotContain("VERIFIED BY PIN", text);
            Assert.Contains("CUSTOMER COPY", text);
            Assert.Contains("Thank You", text);
        }

        /// <summary>
        /// A swipe with no fallback prints S, and each of the fallback reasons tested prints F in
        /// the same spot.
        /// </summary>
        [Theory]
        [InlineData(Fallback.None, "EXP: 29/12 S")]
        [InlineData(Fallback.Technical, "EXP: 29/12 F")]
        [InlineData(Fallback.BrandNotPresent, "EXP: 29/12 F")]
        public void SwipedPurchaseShowsTheSwipeOrFallbackMark(Fallback fallback, string expected)
        {
            TagsObject tags = ApprovedEmvPurchase();
            // Switching the entry method to magnetic stripe removes the chip data lines, so no TVR
            // line appears. The bold brand name then comes from CARD_BRAND, not from the
            // application label.
            tags.SetIntValue(TagsObject.Element.CARD_ENTRY_METHOD, (int)CardEntryMethod.Msr);
            tags.SetIntValue(TagsObject.Element.CARD_BRAND, (int)CardBrand.Visa);
            tags.SetIntValue(TagsObject.Element.FALLBACK, (int)fallback);

            string text = Print(tags, PrinterBase.PrinterEventType.ReceiptMerchantCopy);
            Assert.Contains("<b>Visa</b>", text);
            Assert.Contains(expected, text);
            Assert.DoesNotContain("TVR:", text);
        }

        [Fact]
        public void DeclinedAndFailedPurchases()
        {
            TagsObject tags = ApprovedEmvPurchase();
            tags.SetIntValue(TagsObject.Element.TXN_OUTCOME, (int)TxnOutcome.DeclinedOnline);
            string text = Print(tags, PrinterBase.PrinterEventType.ReceiptMerchantCopy);
            Assert.Contains("NOT APPROVED", text);
            Assert.DoesNotContain("APPROVED 123456", text);
            Assert.DoesNotContain("VERIFIED BY PIN", text);

            // TXN_STATUS is set on top of the declined outcome, so a host timeout status overrides
            // it and the receipt reports the transaction as not completed.
            tags.SetIntValue(TagsObject.Element.TXN_STATUS, (int)TxnStatus.HostTimeout);
            Assert.Contains("TRANSACTION NOT COMPLETED", Print(tags, PrinterBase.PrinterEventType.ReceiptMerchantCopy));
        }

        [Fact]
        public void CustomerCopyFollowsTheCardholderLanguage()
        {
            TagsObject tags = ApprovedEmvPurchase();
            // Only the customer copy follows the cardholder language. The merchant copy stays in
            // English with the same tags.
            tags.SetIntValue(TagsObject.Element.CARDHOLDER_LANGUAGE, (int)Language.French);

            Assert.Contains("COPIE DU CLIENT", Print(tags, PrinterBase.PrinterEventType.ReceiptCustomerCopy));
            Assert.Contains("MERCHANT COPY", Print(tags, PrinterBase.PrinterEventType.ReceiptMerchantCopy));
        }

        [Fact]
        public void TestPatternAndPrinterEncoding()
        {
            var config = PTxCoreRulesTests.Config();
            // Non-ASCII merchant name characters must come out as decimal character references (é
            // is 233, ë is 235), and no raw é may remain in the receipt text.
            config.Merchant.MerchantName = "Café Noël";
            var receipt = new ReceiptBase(config);
            var printed = new System.Collections.Generic.List<PrinterEventArgs>();
            receipt.PrinterEvent += (s, e) => printed.Add(e);

            // Events are recorded in call order, so printed[0] is the test pattern and printed[1]
            // is the receipt.
            receipt.PrintTestPattern();
            receipt.PrintReceipt(ApprovedEmvPurchase(), PrinterBase.PrinterEventType.ReceiptMerchantCopy);

            Assert.Equal(PrinterBase.PrinterEventType.TestPattern, printed[0].EventType);
            Assert.Contains("TEST PATTERN", printed[0].Text);
            Assert.Contains("Caf&#233; No&#235;l", printed[1].Text);
            Assert.DoesNotContain("é", printed[1].Text);
        }

        [Fact]
        public void PartialApprovalMerchantCopyCarriesTheSignatureLine()
        {
            TagsObject tags = ApprovedEmvPurchase();
            tags.SetIntValue(TagsObject.Element.TXN_OUTCOME, (int)TxnOutcome.ApprovedPartial);
            tags.SetBoolValue(TagsObject.Element.SIGNATURE_REQUIRED, true);
            // A partial approval with SIGNATURE_REQUIRED set puts a centred signature line on the
            // merchant copy: an x followed by 43 underscores.
            Assert.Contains("<center>x" + new string('_', 43) + "</center>", Print(tags, PrinterBase.PrinterEventType.ReceiptMerchantCopy));
        }

        [Fact]
        public void FailingPrinterSubscriberIsReported()
        {
            var receipt = new ReceiptBase(PTxCoreRulesTests.Config());
            receipt.PrinterEvent += (s, e) => throw new System.IO.IOException("paper out");
            // An exception thrown by a PrinterEvent subscriber comes back wrapped in
            // PTxCoreException, with a fixed prefix followed by the inner message.
            var e = Assert.Throws<PTxCoreException>(() => receipt.PrintTestPattern());
            Assert.Equal("Printer delegate error!: paper out", e.Message);
        }

        /// <summary>
        /// Each outcome maps to a status heading and to the totals block the report prints: both
        /// sets of totals when in balance, only host totals when out of balance, and only terminal
        /// totals on error.
        /// </summary>
        [Theory]
        [InlineData(TxnOutcome.AdminCompleted, "IN BALANCE", "TERMINAL TOTALS / HOST TOTALS")]
        [InlineData(TxnOutcome.AdminOutOfBalance, "OUT OF BALANCE", "HOST TOTALS")]
        [InlineData(TxnOutcome.NotCompleted, "SETTLEMENT ERROR", "TERMINAL TOTALS")]
        public void SettlementReport(TxnOutcome outcome, string status, string totals)
        {
            var config = PTxCoreRulesTests.Config();
            config.Host.MerchantID = "M42";
            var tags = new TagsObject();
            tags.SetIntValue(TagsObject.Element.TXN_OUTCOME, (int)outcome);
            string printed = null;
            var report = new ReportsBase(config);
            report.PrinterEvent += (s, e) => { Assert.Equal(PrinterBase.PrinterEventType.Settlement, e.EventType); printed = e.Text; };

            report.PrintSettlementReport(tags);

            Assert.Contains("SETTLEMENT REPORT", printed);
            Assert.Contains("<h3><center>" + status + "</center></h3>", printed);
            Assert.Contains(totals, printed);
            Assert.Contains("MERCHANT ID: M42", printed);
            // The report date is taken from the clock when the report prints, in two-digit year,
            // month and day order.
            Assert.Contains("DATE: " + DateTime.Now.ToString("yy/MM/dd", System.Globalization.CultureInfo.InvariantCulture), printed);
        }

        /// <summary>
        /// Overrides the totals section so the report prints a fixed amount too large for an int.
        /// </summary>
        private class TotalsReport : ReportsBase
        {
            public TotalsReport(PTxCoreConfig config) : base(config) { }
            /// <summary>
            /// 3,000,000,000 minor units is above int.MaxValue (2,147,483,647), so
            /// FormatAmountString must accept a long. Divided by 100 and grouped, it prints as
            /// $30,000,000.00.
            /// </summary>
            protected override string PrintSettlementTotals(TagsObject tagsObj) => FormatLine(FormatAmountString(3000000000L));
        }

        [Fact]
        public void SettlementTotalBeyondTheIntRangeIsPrintedWhole()
        {
            string printed = null;
            var report = new TotalsReport(PTxCoreRulesTests.Config());
            report.PrinterEvent += (s, e) => printed = e.Text;
            report.PrintSettlementReport(new TagsObject());
            Assert.Contains("$30,000,000.00", printed);
        }
    }
}
