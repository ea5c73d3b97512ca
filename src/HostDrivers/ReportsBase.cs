/*
 * Builds HTML report text for a receipt printer and passes it with an event type to the inherited
 * PrintText. A settlement report is put together in a fixed order: InitReport opens the html head
 * with the style sheet and caches the merchant language, then header, totals and trailer each
 * append their own table section. InitReport must run first, because the overridable header,
 * totals and trailer methods look up their message text through that cached language. Small row
 * helpers wrap text in table rows for all sections.
 */
using System;
using System.Globalization;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers
{
    public class ReportsBase : PrinterBase
    {
        protected const string HtmlSectionHeader = @"<html><table border=""0"" width=""440"">";
        protected const string HtmlSectionFooter = @"</table></html>";
        protected const string HtmlStyleSheet = @"<!-- h1 {font-size:30px;margin-bottom:-4px;} h2 {font-size:22px;margin-bottom:-4px;} h3 {font-size:16px;margin-bottom:-4px;} p{font-family:Courier New;font-size:} td{font-family:Courier New;font-size:12px;}table{ border-collapse:collapse;} --->";
        protected const int ReceiptNormalFontWidth = 44;
        protected const int ReceiptLargeFontWidth = 22; 
        /// <summary>
        /// Set only in InitReport from the merchant config, so any method that reads it relies on
        /// InitReport having run first.
        /// </summary>
        protected PTxCore.Language _reportLanguage;
        protected PTxCoreConfig _configObj;

        public ReportsBase(PTxCoreConfig configObj)
        {
            _configObj = configObj;
        }

        public void PrintTestPattern()
        {
            // The test pattern skips InitReport, so it has no head or style sheet and never
            // touches the cached language.
            string testPattern = HtmlSectionHeader;
            testPattern += FormatLine("<h2>TEST PATTERN</h2>");
            // The 48-digit ruler makes the printed column count readable straight from the output.
            testPattern += FormatLine("123456789012345678901234567890123456789012345678");
            testPattern += HtmlSectionFooter;
            PrintText(testPattern, PrinterBase.PrinterEventType.TestPattern);
        }

        protected string InitReport()
        {
            _reportLanguage = _configObj.Merchant.Language;

            // Only the html and head are opened here; each section appended afterwards brings its
            // own html and table tags.
            string reportText = "<html><head>" +
                                Environment.NewLine +
                                "<STYLE TYPE=\"text/css\">" +
                                Environment.NewLine +
                                HtmlStyleSheet +
                                Environment.NewLine +
                                "</STYLE></head>";
            return reportText;
        }
        
        /// <summary>
        /// Merchant name, then terminal and merchant IDs, each ID row prefixed by a label looked up
        /// in the report language.
        /// </summary>
        protected virtual string PrintHeader()  
        {  
            string ReceiptText = HtmlSectionHeader;  
            ReceiptText += FormatLine("<h2><b><center>" + _configObj.Merchant.MerchantName + "</center></b></h2>");
            ReceiptText += FormatLine("<br />");

            ReceiptText += FormatLine(Message.GetReceiptText(Message.ReceiptMessageID.TERMINAL_ID, _reportLanguage) + ": " + _configObj.Host.TerminalID);
            ReceiptText += FormatLine(Message.GetReceiptText(Message.ReceiptMessageID.MERCHANT_ID, _reportLanguage) + ": " + _configObj.Host.MerchantID);

            ReceiptText += FormatLine("<br />");

            ReceiptText += HtmlSectionFooter;
            return ReceiptText;  
        }

        protected virtual string PrintTrailer()
        {
            string ReceiptText = HtmlSectionHeader;

            ReceiptText += FormatLine("<br />");
            // Invariant culture fixes the separators, giving a two-digit year and a 24-hour clock
            // whatever the system culture is; the time is local.
            ReceiptText += FormatLine(Message.GetReceiptText(Message.ReceiptMessageID.REPORT_DATE, _reportLanguage) + String.Format(CultureInfo.InvariantCulture, ": {0:yy/MM/dd HH:mm:ss}", DateTime.Now));
            // Closes the section by hand instead of with HtmlSectionFooter, so it can add a
            // horizontal rule after the table.
            ReceiptText += "</table></html><hr align=left width=450>";

            return ReceiptText;
        }

        public void PrintSettlementReport(TagsObject tagsObj)
        {
            // The order matters: InitReport sets the language that the next three calls use.
            string reportText = InitReport();
            reportText += PrintHeader();
            reportText += PrintSettlementTotals(tagsObj);
            reportText += PrintTrailer();

            PrintText(reportText, PrinterBase.PrinterEventType.Settlement);
        }

        protected virtual string PrintSettlementTotals(TagsObject tagsObj)
        {
            string totalsText = HtmlSectionHeader;

            totalsText += FormatLine("<h2><center>" + Message.GetReceiptText(Message.ReceiptMessageID.SETTLEMENT_REPORT, _reportLanguage) + "</center></h2>");

            // The outcome is stored as an int and cast, so any value other than the two admin
            // outcomes, including one with no named member, falls to the error branch.
            PTxCore.TxnOutcome txnOutcome = (PTxCore.TxnOutcome)tagsObj.GetIntValue(TagsObject.Element.TXN_OUTCOME);

            // In balance prints one combined terminal/host heading, out of balance prints separate
            // headings, and the error case shows terminal totals only; this base version adds
            // headings but no amounts.
            if (txnOutcome == PTxCore.TxnOutcome.AdminCompleted)
            {
                totalsText += FormatLine("<h3><center>" + Message.GetReceiptText(Message.ReceiptMessageID.IN_BALANCE, _reportLanguage) + "</center></h3>");
                totalsText += FormatLine("<br /><h3><center>" + Message.GetReceiptText(Message.ReceiptMessageID.TERMINAL_TOTALS, _reportLanguage) + " / " + Message.GetReceiptText(Message.ReceiptMessageID.HOST_TOTALS, _reportLanguage) + "</center></h3>");
            }
            else if (txnOutcome == PTxCore.TxnOutcome.AdminOutOfBalance)
            {
                totalsText += FormatLine("<h3><center>" + Message.GetReceiptText(Message.ReceiptMessageID.OUT_OF_BALANCE, _reportLanguage) + "</center></h3>");
                totalsText += FormatLine("<br /><h3><center>" + Message.GetReceiptText(Message.ReceiptMessageID.TERMINAL_TOTALS, _reportLanguage) + "</center></h3>");
                totalsText += FormatLine("<br /><h3><center>" + Message.GetReceiptText(Message.ReceiptMessageID.HOST_TOTALS, _reportLanguage) + "</center></h3>");
            }
            else
            {
                totalsText += FormatLine("<h3><center>" + Message.GetReceiptText(Message.ReceiptMessageID.SETTLEMENT_ERROR, _reportLanguage) + "</center></h3>");
                totalsText += FormatLine("<br /><h3><center>" + Message.GetReceiptText(Message.ReceiptMessageID.TERMINAL_TOTALS, _reportLanguage) + "</center></h3>");
            }

            totalsText += HtmlSectionFooter;
            
            return totalsText;
        }

        /// <summary>
        /// Spans both columns; text is inserted without escaping, so callers can pass markup such
        /// as the headings above.
        /// </summary>
        protected string FormatLine(string text)
        {
            return "<tr><td colspan = 2>" + text + "</td></tr>";
        }
        /// <summary>
        /// The second cell is right-aligned, for label/value rows.
        /// </summary>
        protected string FormatSpreadLine(string text1, string text2)
        {
            return "<tr><td>" + text1 + "</td><td align=\"right\">" + text2 + "</td></tr>";
        }
        protected string FormatTwoColumn(string text1, string text2)
        {
            return "<tr><td>" + text1 + "</td><td>" + text2 + "</td></tr>";
        }
        /// <summary>
        /// Formatting is left to LanguageUtils, using the merchant's currency code.
        /// </summary>
        protected string FormatAmountString(long amount)
        {
            return LanguageUtils.GetAmountString(amount, _configObj.Merchant.CurrencyCode);
        }
    }
}
