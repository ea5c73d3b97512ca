/*
 * Builds an HTML receipt for a payment transaction from the values in a TagsObject and the
 * terminal configuration, then passes the finished markup and the receipt type to PrintText.
 * PrintReceipt runs InitReceipt first, which stores the copy type and picks the language in two
 * shared fields. It then appends the header, body, result, CVM and trailer sections in that order,
 * and each section method reads those fields. Each of the five section methods opens its own table
 * with HtmlSectionHeader. Rows are either full-width FormatLine cells or two-cell FormatSpreadLine
 * rows, so every section keeps the same two-column layout. The section methods are virtual, so a
 * subclass can replace one part and keep the rest.
 */
using System;
using System.Globalization;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers
{
    /// <summary>
    /// Helper class enabling quick and easy formatting of HTML receipts
    /// </summary>
    public class ReceiptBase : PrinterBase
    {
        /// <summary>
        /// Opening of every section fragment: a borderless table 440 pixels wide. Each section
        /// method starts with it. All of them except PrintTrailer end with HtmlSectionFooter;
        /// PrintTrailer writes its own closing followed by a horizontal rule.
        /// </summary>
        protected const string HtmlSectionHeader = "<html><table border=\"0\" width=\"440\">";
        protected const string HtmlSectionFooter = "</table></html>";
        /// <summary>
        /// CSS that InitReceipt places inside the STYLE element of the head. It sets Courier New at
        /// 12px for table cells, gives the heading levels their sizes with a slightly negative
        /// bottom margin, and collapses table borders.
        /// </summary>
        protected const string HtmlStyleSheet = "<!-- h1 {font-size:30px;margin-bottom:-4px;} h2 {font-size:22px;margin-bottom:-4px;} h3 {font-size:16px;margin-bottom:-4px;} p{font-family:Courier New;font-size:} td{font-family:Courier New;font-size:12px;}table{ border-collapse:collapse;} --->";
        /// <summary>
        /// Character width of a row in the normal font. PrintCvm pads the signature line to this
        /// width, so "x" becomes "x" followed by 43 underscores.
        /// </summary>
        protected const int ReceiptNormalFontWidth = 44;
        protected const int ReceiptLargeFontWidth = 22;

        /// <summary>
        /// Language and copy type of the receipt being built. InitReceipt sets them, and every
        /// section method reads them afterwards. An instance holds only one pair at a time, so two
        /// receipts built at once on the same object would share and overwrite these values.
        /// </summary>
        protected PTxCore.Language _receiptLanguage;
        /// <summary>
        /// Configuration read by all sections: merchant name, language and currency, host IDs,
        /// receipt header and trailer lines, EMV and contactless AID lists, and the signature-line
        /// setting.
        /// </summary>
        protected PTxCoreConfig _configObj;
        protected PrinterEventType _receiptType;

        /// <summary>
        /// Only stores the configuration. The language and receipt type keep their default values
        /// until PrintReceipt runs InitReceipt.
        /// </summary>
        public ReceiptBase(PTxCoreConfig configObj)
        {
            _configObj = configObj;
        }

        /// <summary>
        /// Prints a fixed heading and a numbered ruler row as one section, without the style head.
        /// It does not call InitReceipt, so it neither reads nor changes the stored language and
        /// receipt type.
        /// </summary>
        public void PrintTestPattern()
        {
            string receipt = HtmlSectionHeader;
            receipt += FormatLine("<h2>TEST PATTERN</h2>");
            // Numbered ruler of 48 digits, so a printout shows how many characters fit on one row.
            receipt += FormatLine("123456789012345678901234567890123456789012345678");
            receipt += HtmlSectionFooter;
            PrintText(receipt, PrinterEventType.TestPattern);
        }

        /// <summary>
        /// Print receipt
        /// </summary>
        /// <param name="tagsObj"></param>
        /// <param name="receiptCopy"></param>
        public void PrintReceipt(TagsObject tagsObj, PrinterEventType receiptCopy)
        {
            // InitReceipt must run first. It throws on a null tagsObj before any section runs, and
            // it sets _receiptType and _receiptLanguage, which every later section depends on.
            string receipt = InitReceipt(tagsObj, receiptCopy);
            receipt += PrintHeader(tagsObj);
            receipt += PrintBody(tagsObj);
            receipt += PrintResult(tagsObj);
            receipt += PrintCvm(tagsObj);
            receipt += PrintTrailer(tagsObj);

            // The same receiptCopy value that decided the content above also goes to PrintText as
            // the printer event type.
            PrintText(receipt, receiptCopy);
        }

        /// <summary>
        /// Initialize a receipt. Choose the default receipt language.
        /// </summary>
        /// <param name="tagsObj"></param>
        /// <param name="receiptType"></param>
        /// <returns></returns>
        private string InitReceipt(TagsObject tagsObj, PrinterEventType receiptType)
        {
            // This is the only null check PrintHeader relies on, because PrintHeader itself has
            // none.
            if (tagsObj == null) throw new ArgumentNullException("tagsObj");
            _receiptType = receiptType;

            // Only the customer copy uses the cardholder language from the tag, cast directly to
            // the language enum. The merchant copy and any other type use the merchant's
            // configured language.
            if (receiptType == PrinterEventType.ReceiptCustomerCopy)
                _receiptLanguage = (PTxCore.Language)tagsObj.GetIntValue(TagsObject.Element.CARDHOLDER_LANGUAGE);
            else
                _receiptLanguage = _configObj.Merchant.Language;

            // Returns only the opening html and head with the style sheet, and no closing html
            // tag. Each section that follows is appended as its own html/table fragment.
            string receipt = "<html><head>" + Environment.NewLine + "<STYLE TYPE=\"text/css\">" + Environment.NewLine + HtmlStyleSheet + Environment.NewLine + "</STYLE></head>";
            return receipt;
        }

        /// <summary>
        /// Print the printer header part on a receipt.
        /// </summary>
        /// <param name="tagsObj"></param>
        /// <returns></returns>
        protected virtual string PrintHeader(TagsObject tagsObj)
        {
            // Header rows come from configuration: the merchant name as a centred heading, then
            // four centred header lines. Each of those lines is printed even when it is empty.
            string receipt = HtmlSectionHeader;
            receipt += FormatLine("<h2><b><center>" + _configObj.Merchant.MerchantName + "</center></b></h2>");
            receipt += FormatLine("<center>" + _configObj.Receipt.HeaderLine1 + "</center>");
            receipt += FormatLine("<center>" + _configObj.Receipt.HeaderLine2 + "</center>");
            receipt += FormatLine("<center>" + _configObj.Receipt.HeaderLine3 + "</center>");
            receipt += FormatLine("<center>" + _configObj.Receipt.HeaderLine4 + "</center>");
            // Spacer row between the configured lines and the labelled ID rows.
            receipt += FormatLine("<br />");
            // Labels come from Message in the receipt language, so the merchant and customer
            // copies can differ in language but show the same IDs.
            receipt += FormatLine(Message.GetReceiptText(Message.ReceiptMessageID.TERMINAL_ID, _receiptLanguage) + ": " + _configObj.Host.TerminalID);
            receipt += FormatLine(Message.GetReceiptText(Message.ReceiptMessageID.MERCHANT_ID, _receiptLanguage) + ": " + _configObj.Host.MerchantID);
            // Print invoice (ticket) number if available.
            if (tagsObj.GetStringValue(TagsObject.Element.INVOICE_NUMBER).Length > 0)
                receipt += FormatLine(Message.GetReceiptText(Message.ReceiptMessageID.INVOICE_NUM, _receiptLanguage) + ": " + tagsObj.GetStringValue(TagsObject.Element.INVOICE_NUMBER));

            // The invoice row above is added only when the tag has text; an empty invoice number
            // leaves no row at all.
            receipt += HtmlSectionFooter;
            return receipt;
        }

        /// <summary>
        /// Builds the transaction-type heading, the card rows, the debit or EBT account row, and
        /// the amount block, in that order. Throws on a null tagsObj.
        /// </summary>
        protected virtual string PrintBody(TagsObject tagsObj)
        {
            if (tagsObj == null) throw new ArgumentNullException("tagsObj");
            string receipt = HtmlSectionHeader;
            receipt += FormatLine("<br />");
            // Merchant lines
            PTxCore.TxnOutcome txnOutcome = (PTxCore.TxnOutcome)tagsObj.GetIntValue(TagsObject.Element.TXN_OUTCOME);
            // TXN_TYPE is cast straight from the stored integer. A value with no case below
            // reaches the default branch.
            PTxCore.TxnType txnType = (PTxCore.TxnType)tagsObj.GetIntValue(TagsObject.Element.TXN_TYPE);

            // Print txn type
            switch (txnType)
            {
                // All five purchase variants share the PURCHASE heading. The type still matters
                // elsewhere: PrintResult checks for Completion, and the EBT rows check for
                // VoucherClearPurchase.
                case PTxCore.TxnType.Purchase:
                case PTxCore.TxnType.ForcePostPurchase:
                case PTxCore.TxnType.TelephoneAuthorizedPurchase:
                case PTxCore.TxnType.RecurringPurchase:
                case PTxCore.TxnType.FloorLimitPurchase:
                    receipt += FormatLine("<h2><center>" + Message.GetReceiptText(Message.ReceiptMessageID.PURCHASE, _receiptLanguage) + "</center></h2>");
                    break;
                case PTxCore.TxnType.Return:
                    receipt += FormatLine("<h2><center>" + Message.GetReceiptText(Message.ReceiptMessageID.RETURN, _receiptLanguage) + "</center></h2>");
                    break;
                // Both VoidPurchase and VoidPreAuth print the VOID_PURCHASE text.
                case PTxCore.TxnType.VoidPurchase:
                case PTxCore.TxnType.VoidPreAuth:
                    receipt += FormatLine("<h2><center>" + Message.GetReceiptText(Message.ReceiptMessageID.VOID_PURCHASE, _receiptLanguage) + "</center></h2>");
                    break;
                case PTxCore.TxnType.VoidReturn:
                    receipt += FormatLine("<h2><center>" + Message.GetReceiptText(Message.ReceiptMessageID.VOID_RETURN, _receiptLanguage) + "</center></h2>");
                    break;
                case PTxCore.TxnType.PreAuth:
                    receipt += FormatLine("<h2><center>" + Message.GetReceiptText(Message.ReceiptMessageID.PRE_AUTH, _receiptLanguage) + "</center></h2>");
                    break;
                case PTxCore.TxnType.Completion:
                    receipt += FormatLine("<h2><center>" + Message.GetReceiptText(Message.ReceiptMessageID.PRE_AUTH_COMPLETION, _receiptLanguage) + "</center></h2>");
                    break;
                case PTxCore.TxnType.AuthOnly:
                    receipt += FormatLine("<h2><center>" + Message.GetReceiptText(Message.ReceiptMessageID.AUTH_ONLY, _receiptLanguage) + "</center></h2>");
                    break;
                case PTxCore.TxnType.CashAdvance:
                    receipt += FormatLine("<h2><center>" + Message.GetReceiptText(Message.ReceiptMessageID.CASH_ADVANCE, _receiptLanguage) + "</center></h2>");
                    break;
                case PTxCore.TxnType.Discharge:
                    receipt += FormatLine("<h2><center>" + Message.GetReceiptText(Message.ReceiptMessageID.DISCHARGE, _receiptLanguage) + "</center></h2>");
                    break;
                default:
                    // Types without a case here, VoucherClearPurchase among them, print the enum's
                    // ToDescription text. That call takes no language, so this heading ignores
                    // _receiptLanguage.
                    receipt += FormatLine("<h2><center>" + txnType.ToDescription() + "</center></h2>");
                    break;
            }

            // Print account info (card brand)
            PTxCore.CardEntryMethod cardEntryMethod = (PTxCore.CardEntryMethod)tagsObj.GetIntValue(TagsObject.Element.CARD_ENTRY_METHOD);
            // Display expiry date if available
            string expDate = tagsObj.GetStringValue(TagsObject.Element.t5F24_EXPIRY_DATE);
            // PAN from the application PAN tag. It is always shown through a PciDss mask, never in
            // full.
            string panApp = tagsObj.GetStringValue(TagsObject.Element.t5A_APP_PAN);
            // The whole card and account block is skipped unless both the PAN and the expiry date
            // are non-empty. If either is missing, the receipt goes from the heading straight to
            // the amounts, and no debit or EBT row is printed.
            if (panApp.Length != 0 && expDate.Length != 0)
            {
                // An entry method outside the five branches below prints no card rows, but it
                // still reaches the account rows after them.
                if (cardEntryMethod == PTxCore.CardEntryMethod.EmvInserted)
                {
                    // Use preferred name or app label
                    string appLabel = "";
                    // The preferred name is used only when the issuer code table tag equals 1. If
                    // that is not the case, or the name is empty, the application label is tried,
                    // then the name of the configured chip AID that matches tag 4F. If all three
                    // are empty, an empty bold row is printed.
                    if (tagsObj.GetIntValue(TagsObject.Element.t9F11_ISSUER_CODETABLE) == 1)
                        appLabel = tagsObj.GetStringValue(TagsObject.Element.t9F12_APP_PREFERRED_NAME);
                    if (appLabel.Length == 0)
                        appLabel = tagsObj.GetStringValue(TagsObject.Element.t50_APP_LABEL);
                    if (appLabel.Length == 0)
                    {
                        // RetrieveAid can return null when no configured AID matches, hence the
                        // check before reading Name.
                        PTxCoreConfigAid tempAid = _configObj.EMV.RetrieveAid(tagsObj.GetStringValue(TagsObject.Element.t4F_AID));
                        if (tempAid != null)
                            appLabel = tempAid.Name;
                    }

                    receipt += FormatLine("<b>" + appLabel + "</b>");
                    // For inserted chip cards the AID row is always printed, even when tag 4F is
                    // empty.
                    receipt += FormatLine(tagsObj.GetStringValue(TagsObject.Element.t4F_AID));

                    if (_receiptType == PrinterEventType.ReceiptMerchantCopy)
                        receipt = receipt + FormatSpreadLine(PciDss.MaskPan(panApp), Message.GetReceiptText(Message.ReceiptMessageID.EXP, _receiptLanguage) + String.Format(CultureInfo.InvariantCulture, ": {0}/{1} ", expDate.Substring(0, 2), expDate.Substring(2, 2)) + Message.GetReceiptText(Message.ReceiptMessageID.CHIP_ABBREVIATION, _receiptLanguage));
                    else if (_receiptType == PrinterEventType.ReceiptCustomerCopy)
                        receipt += FormatSpreadLine(PciDss.MaskPanCustomer(panApp), Message.GetReceiptText(Message.ReceiptMessageID.EXP, _receiptLanguage) + ": " + "**/** " + Message.GetReceiptText(Message.ReceiptMessageID.CHIP_ABBREVIATION, _receiptLanguage));

                    // TVR_TSI_LABEL is a composite format text with two slots, filled with tags 95
                    // and 9B. The next row fills ATC_AC_LABEL the same way with the transaction
                    // counter and the cryptogram.
                    receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, Message.GetReceiptText(Message.ReceiptMessageID.TVR_TSI_LABEL, _receiptLanguage), tagsObj.GetStringValue(TagsObject.Element.t95_TVR), tagsObj.GetStringValue(TagsObject.Element.t9B_TSI)));
                    receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, Message.GetReceiptText(Message.ReceiptMessageID.ATC_AC_LABEL, _receiptLanguage), tagsObj.GetStringValue(TagsObject.Element.t9F36_ATC), tagsObj.GetStringValue(TagsObject.Element.t9F26_CRYPTOGRAM)));
                }
                else if (cardEntryMethod == PTxCore.CardEntryMethod.Msr)
                {
                    // Magstripe has no application label, so the brand's ToDescription text is
                    // shown instead. Like the default heading, it is not translated.
                    PTxCore.CardBrand cardBrand = (PTxCore.CardBrand)tagsObj.GetIntValue(TagsObject.Element.CARD_BRAND);

                    receipt += FormatLine("<b>" + cardBrand.ToDescription() + "</b>");

                    // The swipe abbreviation is the default. It is replaced by the fallback
                    // abbreviation only when the fallback tag is BrandNotPresent or Technical;
                    // every other fallback value keeps the swipe text.
                    string receiptEntryType = Message.GetReceiptText(Message.ReceiptMessageID.SWIPE_ABBREVIATION, _receiptLanguage);
                    // Fallback?
                    PTxCore.Fallback fallback = (PTxCore.Fallback)tagsObj.GetIntValue(TagsObject.Element.FALLBACK);
                    if (fallback == PTxCore.Fallback.BrandNotPresent || fallback == PTxCore.Fallback.Technical)
                        receiptEntryType = Message.GetReceiptText(Message.ReceiptMessageID.FALLBACK_ABBREVIATION, _receiptLanguage);

                    // Same masking and expiry split as the chip branch, with the entry
                    // abbreviation chosen above appended after the expiry.
                    if (_receiptType == PrinterEventType.ReceiptMerchantCopy)
                        receipt = receipt + FormatSpreadLine(PciDss.MaskPan(panApp), Message.GetReceiptText(Message.ReceiptMessageID.EXP, _receiptLanguage) + String.Format(CultureInfo.InvariantCulture, ": {0}/{1} ", expDate.Substring(0, 2), expDate.Substring(2, 2)) + receiptEntryType);
                    else if (_receiptType == PrinterEventType.ReceiptCustomerCopy)
                        receipt += FormatSpreadLine(PciDss.MaskPanCustomer(panApp), Message.GetReceiptText(Message.ReceiptMessageID.EXP, _receiptLanguage) + ": " + "**/** " + receiptEntryType);
                }
                else if (cardEntryMethod == PTxCore.CardEntryMethod.MsrContactless)
                {
                    // Magstripe-read contactless uses the brand description as its title, like a
                    // swipe, and the proximity abbreviation on the PAN row.
                    PTxCore.CardBrand cardBrand = (PTxCore.CardBrand)tagsObj.GetIntValue(TagsObject.Element.CARD_BRAND);
                    receipt += FormatLine("<b>" + cardBrand.ToDescription() + "</b>");
                    // Here the AID row appears only when tag 4F has text, unlike the two chip
                    // branches, which always print it.
                    if (tagsObj.GetStringValue(TagsObject.Element.t4F_AID).Length > 0)
                        receipt += FormatLine(tagsObj.GetStringValue(TagsObject.Element.t4F_AID));

                    if (_receiptType == PrinterEventType.ReceiptMerchantCopy)
                        receipt = receipt + FormatSpreadLine(PciDss.MaskPan(panApp), Message.GetReceiptText(Message.ReceiptMessageID.EXP, _receiptLanguage) + String.Format(CultureInfo.InvariantCulture, ": {0}/{1} ", expDate.Substring(0, 2), expDate.Substring(2, 2)) + Message.GetReceiptText(Message.ReceiptMessageID.PROXIMITY_ABBREVIATION, _receiptLanguage));
                    else if (_receiptType == PrinterEventType.ReceiptCustomerCopy)
                        receipt += FormatSpreadLine(PciDss.MaskPanCustomer(panApp), Message.GetReceiptText(Message.ReceiptMessageID.EXP, _receiptLanguage) + ": " + "**/** " + Message.GetReceiptText(Message.ReceiptMessageID.PROXIMITY_ABBREVIATION, _receiptLanguage));
                }
                else if (cardEntryMethod == PTxCore.CardEntryMethod.EmvContactless)
                {
                    // Use preferred name or app label
                    string appLabel = "";
                    // Same label chain as the inserted chip branch, except that the last fallback
                    // name comes from the contactless AID list rather than the EMV one.
                    if (tagsObj.GetIntValue(TagsObject.Element.t9F11_ISSUER_CODETABLE) == 1)
                        appLabel = tagsObj.GetStringValue(TagsObject.Element.t9F12_APP_PREFERRED_NAME);
                    if (appLabel.Length == 0)
                        appLabel = tagsObj.GetStringValue(TagsObject.Element.t50_APP_LABEL);
                    if (appLabel.Length == 0)
                    {
                        PTxCoreConfigContactlessAid tempAid = _configObj.Contactless.RetrieveAid(tagsObj.GetStringValue(TagsObject.Element.t4F_AID));
                        if (tempAid != null)
                            appLabel = tempAid.Name;
                    }

                    receipt += FormatLine("<b>" + appLabel + "</b>");
                    // AID row is printed unconditionally, as for inserted chip cards.
                    receipt += FormatLine(tagsObj.GetStringValue(TagsObject.Element.t4F_AID));

                    // Same masked PAN and expiry layout, ending with the proximity abbreviation.
                    if (_receiptType == PrinterEventType.ReceiptMerchantCopy)
                        receipt = receipt + FormatSpreadLine(PciDss.MaskPan(panApp), Message.GetReceiptText(Message.ReceiptMessageID.EXP, _receiptLanguage) + String.Format(CultureInfo.InvariantCulture, ": {0}/{1} ", expDate.Substring(0, 2), expDate.Substring(2, 2)) + Message.GetReceiptText(Message.ReceiptMessageID.PROXIMITY_ABBREVIATION, _receiptLanguage));
                    else if (_receiptType == PrinterEventType.ReceiptCustomerCopy)
                        receipt += FormatSpreadLine(PciDss.MaskPanCustomer(panApp), Message.GetReceiptText(Message.ReceiptMessageID.EXP, _receiptLanguage) + ": " + "**/** " + Message.GetReceiptText(Message.ReceiptMessageID.PROXIMITY_ABBREVIATION, _receiptLanguage));

                    // Brand specific contactless data
                    PTxCore.CardBrand cardBrand = (PTxCore.CardBrand)tagsObj.GetIntValue(TagsObject.Element.CARD_BRAND);

                    // Visa and UnionPay show tags 9F66 and 9F6C under the TTQ/CTQ label. Discover
                    // shows 9F66 and 9F71 under TTQ/CPR. Every other brand shows TVR and TSI, as
                    // the inserted chip branch does. The ATC and cryptogram row follows for all
                    // brands.
                    if (cardBrand == PTxCore.CardBrand.Visa || cardBrand == PTxCore.CardBrand.UnionPay)
                        receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, Message.GetReceiptText(Message.ReceiptMessageID.TTQ_CTQ_LABEL, _receiptLanguage), tagsObj.GetStringValue(TagsObject.Element.t9F66_PROPRIETARY_BRAND_DATA), tagsObj.GetStringValue(TagsObject.Element.t9F6C_PROPRIETARY_BRAND_DATA)));
                    else if (cardBrand == PTxCore.CardBrand.Discover)
                        receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, Message.GetReceiptText(Message.ReceiptMessageID.TTQ_CPR_LABEL, _receiptLanguage), tagsObj.GetStringValue(TagsObject.Element.t9F66_PROPRIETARY_BRAND_DATA), tagsObj.GetStringValue(TagsObject.Element.t9F71_PROPRIETARY_BRAND_DATA)));
                    else
                        receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, Message.GetReceiptText(Message.ReceiptMessageID.TVR_TSI_LABEL, _receiptLanguage), tagsObj.GetStringValue(TagsObject.Element.t95_TVR), tagsObj.GetStringValue(TagsObject.Element.t9B_TSI)));

                    receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, Message.GetReceiptText(Message.ReceiptMessageID.ATC_AC_LABEL, _receiptLanguage), tagsObj.GetStringValue(TagsObject.Element.t9F36_ATC), tagsObj.GetStringValue(TagsObject.Element.t9F26_CRYPTOGRAM)));
                }
                else if (cardEntryMethod == PTxCore.CardEntryMethod.Manual)
                {
                    // Manual entry prints the brand description and the manual abbreviation, with
                    // no AID or chip data rows.
                    PTxCore.CardBrand cardBrand = (PTxCore.CardBrand)tagsObj.GetIntValue(TagsObject.Element.CARD_BRAND);
                    receipt += FormatLine("<b>" + cardBrand.ToDescription() + "</b>");

                    if (_receiptType == PrinterEventType.ReceiptMerchantCopy)
                        receipt = receipt + FormatSpreadLine(PciDss.MaskPan(panApp), Message.GetReceiptText(Message.ReceiptMessageID.EXP, _receiptLanguage) + String.Format(CultureInfo.InvariantCulture, ": {0}/{1} ", expDate.Substring(0, 2), expDate.Substring(2, 2)) + Message.GetReceiptText(Message.ReceiptMessageID.MANUAL_ABBREVIATION, _receiptLanguage));
                    else if (_receiptType == PrinterEventType.ReceiptCustomerCopy)
                        receipt += FormatSpreadLine(PciDss.MaskPanCustomer(panApp), Message.GetReceiptText(Message.ReceiptMessageID.EXP, _receiptLanguage) + ": " + "**/** " + Message.GetReceiptText(Message.ReceiptMessageID.MANUAL_ABBREVIATION, _receiptLanguage));
                }

                // Account rows follow whichever entry-method branch ran. They are still inside the
                // block that requires both PAN and expiry, and a class other than Debit or EBT
                // adds no row.
                PTxCore.TxnClass txnClass = (PTxCore.TxnClass)tagsObj.GetIntValue(TagsObject.Element.TXN_CLASS);
                if (txnClass == PTxCore.TxnClass.Debit) // debit transaction
                {
                    PTxCore.DebitAccountType debitAccountType = (PTxCore.DebitAccountType)tagsObj.GetIntValue(TagsObject.Element.DEBIT_ACCOUNT_TYPE);
                    // Checking prints the CHEQUING text as the account name; Savings prints
                    // SAVINGS.
                    switch (debitAccountType)
                    {
                        case PTxCore.DebitAccountType.Checking:
                            receipt += FormatLine(Message.GetReceiptText(Message.ReceiptMessageID.DEBIT_ACCOUNT, _receiptLanguage) + ": " + Message.GetReceiptText(Message.ReceiptMessageID.CHEQUING, _receiptLanguage));
                            break;
                        case PTxCore.DebitAccountType.Savings:
                            receipt += FormatLine(Message.GetReceiptText(Message.ReceiptMessageID.DEBIT_ACCOUNT, _receiptLanguage) + ": " + Message.GetReceiptText(Message.ReceiptMessageID.SAVINGS, _receiptLanguage));
                            break;
                        case PTxCore.DebitAccountType.Default:
                        default:
                            // Default and any unlisted account type print a row only when the card
                            // brand is Interac. Other debit brands get no account row in that
                            // case.
                            if (tagsObj.GetIntValue(TagsObject.Element.CARD_BRAND) == (int)PTxCore.CardBrand.Interac)
                                receipt += FormatLine(Message.GetReceiptText(Message.ReceiptMessageID.DEBIT_ACCOUNT, _receiptLanguage) + ": " + Message.GetReceiptText(Message.ReceiptMessageID.DEFAULT, _receiptLanguage));
                            break;
                    }
                }
                else if (txnClass == PTxCore.TxnClass.EBT)
                {
                    //Print voucher number for clear purchase transaction
                    if (txnType == PTxCore.TxnType.VoucherClearPurchase)
                        receipt += FormatLine(Message.GetReceiptText(Message.ReceiptMessageID.EBT_VOUCHER_NUMBER, _receiptLanguage) + ": " + tagsObj.GetStringValue(TagsObject.Element.EBT_VOUCHER_NUMBER));

                    // An unknown EBT account type prints the DEFAULT text, so an EBT transaction
                    // that reaches this point always gets an account row.
                    PTxCore.EbtAccountType ebtAccountType = (PTxCore.EbtAccountType)tagsObj.GetIntValue(TagsObject.Element.EBT_ACCOUNT_TYPE);
                    string accountType;
                    switch (ebtAccountType)
                    {
                        case PTxCore.EbtAccountType.FoodStamp:
                            accountType = Message.GetReceiptText(Message.ReceiptMessageID.FOODSTAMP, _receiptLanguage);
                            break;
                        case PTxCore.EbtAccountType.CashBenefit:
                            accountType = Message.GetReceiptText(Message.ReceiptMessageID.CASHBENEFIT, _receiptLanguage);
                            break;
                        default:
                            accountType = Message.GetReceiptText(Message.ReceiptMessageID.DEFAULT, _receiptLanguage);
                            break;
                    }
                    receipt += FormatLine(Message.GetReceiptText(Message.ReceiptMessageID.EBT_ACCOUNT, _receiptLanguage) + ": " + accountType);
                }
            }
            // Spacer before the amounts. It is printed whether or not the card block ran.
            receipt += FormatLine("<br />");
            // Amounts are integers as stored in the tags. GetAmountString turns them into text
            // with the merchant currency code, and no other formatting is applied.
            int cashbackAmount = tagsObj.GetIntValue(TagsObject.Element.CASHBACK_AMOUNT);
            int tipAmount = tagsObj.GetIntValue(TagsObject.Element.TIP_AMOUNT);
            int authAmount = tagsObj.GetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT);
            // NotSet marks "no tax". Tax is read only for commercial cards, and the later
            // "taxAmount > 0" tests skip it otherwise. A commercial card with zero tax is treated
            // the same way.
            int taxAmount = TagsObject.NotSet;
            // Tax is read only for a commercial card. For every other card taxAmount keeps NotSet.
            if (tagsObj.GetBoolValue(TagsObject.Element.COMMERCIAL_CARD))
                taxAmount = tagsObj.GetIntValue(TagsObject.Element.COMMERCIAL_CARD_TAX_AMOUNT);

            // print amount field
            if (txnType == PTxCore.TxnType.PreAuth && IsApproved(txnOutcome))
            {
                // An approved pre-authorization prints the authorized amount plus tip and total
                // rows of underscores for hand entry, instead of the breakdown below. A
                // pre-authorization that is not approved takes the else branch, which prints its
                // amounts like any other type.
                receipt += FormatSpreadLine("<h2>" + Message.GetReceiptText(Message.ReceiptMessageID.AMOUNT, _receiptLanguage) + "</h2>", "<h2>" + GetAmountString(authAmount) + "</h2>");
                receipt += FormatSpreadLine("<h2>" + Message.GetReceiptText(Message.ReceiptMessageID.TIP, _receiptLanguage) + "</h2>", "____________________");
                // The ISO symbol of the merchant currency follows the Total label directly inside
                // the same heading.
                receipt += FormatSpreadLine("<h2>" + Message.GetReceiptText(Message.ReceiptMessageID.TOTAL, _receiptLanguage) + LanguageUtils.GetCurrencyIsoSymbol(_configObj.Merchant.CurrencyCode) + "</h2>", "____________________");
            }
            else
            {
                // calculate base amount excluding tip, cashback and tax
                int amountField = authAmount;
                // Only positive parts are subtracted. Example: auth 1150, tip 100, cashback 0 and
                // no tax give a base of 1050, so the rows are Amount 1050, Tip 100 and Total 1150.
                // Zero or negative values leave the base unchanged and print no row.
                if (tipAmount > 0) amountField = amountField - tipAmount;
                if (cashbackAmount > 0) amountField = amountField - cashbackAmount;
                if (taxAmount > 0) amountField = amountField - taxAmount;

                // only print amount field if it differs from the total
                if (amountField != authAmount)
                {
                    // With no positive tip, cashback or tax, amountField equals authAmount, so
                    // only the Total row appears and the same figure is not printed twice.
                    receipt += FormatSpreadLine("<b>" + Message.GetReceiptText(Message.ReceiptMessageID.AMOUNT, _receiptLanguage) + "</b>", "<b>" + GetAmountString(amountField) + "</b>");
                }

                if (tipAmount > 0)
                {
                    receipt += FormatSpreadLine("<b>" + Message.GetReceiptText(Message.ReceiptMessageID.TIP, _receiptLanguage) + "</b>", "<b>" + GetAmountString(tipAmount) + "</b>");
                }

                if (cashbackAmount > 0)
                {
                    receipt += FormatSpreadLine("<b>" + Message.GetReceiptText(Message.ReceiptMessageID.CASHBACK, _receiptLanguage) + "</b>", "<b>" + GetAmountString(cashbackAmount) + "</b>");
                }

                // The tax row appears only when the commercial-card tax read above was positive.
                if (taxAmount > 0)
                {
                    receipt += FormatSpreadLine("<b>" + Message.GetReceiptText(Message.ReceiptMessageID.TAX, _receiptLanguage) + "</b>", "<b>" + GetAmountString(taxAmount) + "</b>");
                }
                // print total authorized amount
                receipt += FormatSpreadLine("<h2>" + Message.GetReceiptText(Message.ReceiptMessageID.TOTAL, _receiptLanguage) + LanguageUtils.GetCurrencyIsoSymbol(_configObj.Merchant.CurrencyCode) + "</h2>", "<h2>" + GetAmountString(authAmount) + "</h2>");
            }
            // Closes the body table so the result section starts its own fragment.
            receipt += HtmlSectionFooter;
            return receipt;
        }

        /// <summary>
        /// Print the result part of the receipt.
        /// </summary>
        /// <param name="tagsObj"></param>
        /// <returns></returns>
        protected virtual string PrintResult(TagsObject tagsObj)
        {
            // Prints one centred result heading. Any status other than OK prints NOT_COMPLETED,
            // whatever the outcome tag holds.
            if (tagsObj == null) throw new ArgumentNullException("tagsObj");
            string receipt = HtmlSectionHeader;
            PTxCore.TxnStatus txnStatus = (PTxCore.TxnStatus)tagsObj.GetIntValue(TagsObject.Element.TXN_STATUS);
            PTxCore.TxnOutcome txnOutcome = (PTxCore.TxnOutcome)tagsObj.GetIntValue(TagsObject.Element.TXN_OUTCOME);

            // print result lines
            if (txnStatus == PTxCore.TxnStatus.OK)
            {
                // The customer copy of a Completion gets only a blank row. The merchant copy of
                // the same completion still gets the full result text.
                if (_receiptType == PrinterEventType.ReceiptCustomerCopy && tagsObj.GetIntValue(TagsObject.Element.TXN_TYPE) == (int)PTxCore.TxnType.Completion)
                {
                    // No message is printed for the customer copy for preauthorization completion transactions
                    receipt += FormatLine("<br />");
                }
                else
                {
                    // Print standard result message if no result message is provided by host
                    receipt += FormatLine("<br />");

                    // Host text for the matching copy type takes precedence over the built-in
                    // outcome text. If that copy's own text is empty, the code falls through to
                    // the outcome switch and never uses the other copy's text. Any receipt type
                    // other than these two always uses the switch.
                    if (_receiptType == PrinterEventType.ReceiptCustomerCopy && tagsObj.GetStringValue(TagsObject.Element.CARDHOLDER_RECEIPT_TEXT).Length != 0)
                        receipt += FormatLine("<h2><center>" + tagsObj.GetStringValue(TagsObject.Element.CARDHOLDER_RECEIPT_TEXT) + "</center></h2>");
                    else if (_receiptType == PrinterEventType.ReceiptMerchantCopy && tagsObj.GetStringValue(TagsObject.Element.MERCHANT_RECEIPT_TEXT).Length != 0)
                        receipt += FormatLine("<h2><center>" + tagsObj.GetStringValue(TagsObject.Element.MERCHANT_RECEIPT_TEXT) + "</center></h2>");
                    else
                    {
                        switch (txnOutcome)
                        {
                            case PTxCore.TxnOutcome.ApprovedOnline:
                            case PTxCore.TxnOutcome.ApprovedOffline:
                            case PTxCore.TxnOutcome.ApprovedMerchantStandin:
                            case PTxCore.TxnOutcome.ApprovedPartial:
                                // The four approved outcomes print APPROVED followed by the
                                // trimmed approval code from tag 89. For example, " A1B2 " becomes
                                // "A1B2". An empty code leaves only the label and a trailing
                                // space.
                                receipt += FormatLine("<h2><center>" + Message.GetReceiptText(Message.ReceiptMessageID.APPROVED, _receiptLanguage) + " " + tagsObj.GetStringValue(TagsObject.Element.t89_APPROVAL_CODE).Trim() + "</center></h2>");
                                break;

                            case PTxCore.TxnOutcome.DeclinedOnline:
                            case PTxCore.TxnOutcome.DeclinedOffline:
                            // Chip reversal is reported as NOT_APPROVED, like an ordinary online
                            // or offline decline.
                            case PTxCore.TxnOutcome.DeclinedChipReversal:
                                receipt += FormatLine("<h2><center>" + Message.GetReceiptText(Message.ReceiptMessageID.NOT_APPROVED, _receiptLanguage) + "</center></h2>");
                                break;
                            // Any outcome outside the seven listed, including an unset or unknown
                            // value, is shown as not completed.
                            default:
                                // Not valid transaction: print "not completed"
                                receipt += FormatLine("<h2><center>" + Message.GetReceiptText(Message.ReceiptMessageID.NOT_COMPLETED, _receiptLanguage) + "</center></h2>");
                                break;
                        }
                    }
                }
            }
            else
            {
                // Transaction is not OK: print "not completed"
                receipt += FormatLine("<h2><center>" + Message.GetReceiptText(Message.ReceiptMessageID.NOT_COMPLETED, _receiptLanguage) + "</center></h2><br />");
            }

            // The non-OK branch above adds its own line break inside the row, so both paths leave
            // space before the CVM section.
            receipt += HtmlSectionFooter;
            return receipt;
        }

        /// <summary>
        /// Print the Card Holder Verification Method (CVM) part of the receipt.
        /// </summary>
        /// <param name="tagsObj"></param>
        /// <returns></returns>
        protected virtual string PrintCvm(TagsObject tagsObj)
        {
            // Prints verification rows only for an OK, approved merchant copy. Customer copies,
            // declines and incomplete transactions get at most the closing spacer.
            if (tagsObj == null) throw new ArgumentNullException("tagsObj");
            string receipt = HtmlSectionHeader;
            // verify if signature capture file is available
            bool cvmSignature = false;
            string capturedSignatureFile = tagsObj.GetStringValue(TagsObject.Element.SIGNATURE_CAPTURE_FILE);
            // A null or empty signature file value means no captured signature. Any non-empty
            // value counts as captured; the file itself is not checked here.
            if (capturedSignatureFile == null || capturedSignatureFile.Length == 0)
                cvmSignature = false;
            else
                cvmSignature = true;

            // print cvm lines
            PTxCore.TxnOutcome txnOutcome = (PTxCore.TxnOutcome)tagsObj.GetIntValue(TagsObject.Element.TXN_OUTCOME);
            if (tagsObj.GetIntValue(TagsObject.Element.TXN_STATUS) == (int)PTxCore.TxnStatus.OK && IsApproved(txnOutcome))
            {
                // Only for merchant copy receipt
                if (_receiptType == PrinterEventType.ReceiptMerchantCopy)
                {
                    // A captured signature takes precedence over both the SIGNATURE_REQUIRED flag
                    // and the card's verification results.
                    if (cvmSignature)
                    {
                        // Print signature captured line
                        receipt += FormatLine("<br /><center>" + Message.GetReceiptText(Message.ReceiptMessageID.SIGNATURE_CAPTURED, _receiptLanguage) + "</center>");
                        // The cardholder name from tag 5F20 follows every variant of the
                        // verification row, and may be empty.
                        receipt += FormatLine(tagsObj.GetStringValue(TagsObject.Element.t5F20_CARDHOLDER_NAME));
                    }
                    else
                    {
                        string signLine;
                        // print cardholder line for signature CVM
                        if (tagsObj.GetBoolValue(TagsObject.Element.SIGNATURE_REQUIRED))
                        {
                            // When the flag is set, a blank signature line is printed without
                            // consulting the card's verification results at all.
                            signLine = "x";
                            // print long signature line followed by cardholder name
                            receipt += FormatLine("<br /><center>" + signLine.PadRight(ReceiptNormalFontWidth, '_') + "</center>");
                            receipt += FormatLine(tagsObj.GetStringValue(TagsObject.Element.t5F20_CARDHOLDER_NAME) + "<br />");
                        }
                        else
                        {
                            // An empty verification-results tag is replaced by "000000" so that
                            // cvmHex always has a first byte to test. That byte is zero, so it
                            // matches neither test below, and the result depends only on whether a
                            // PIN block is present.
                            string cardCvm = tagsObj.GetStringValue(TagsObject.Element.t9F34_CVM);
                            if (cardCvm.Length == 0)
                                cardCvm = "000000";
                            // Only the first byte of the converted array is used by the tests
                            // below.
                            byte[] cvmHex = B2Utilities.StringToHexArray(cardCvm);

                            // The test below compares only the low six bits of the first byte
                            // (mask 0x3F). 0x01, 0x02 and 0x04 select the PIN text, and so does
                            // any non-empty PIN block, whatever the byte holds. Example: 0x42
                            // masks to 0x02 and prints VERIFIED_BY_PIN.
                            PTxCore.CardEntryMethod cardEntryMethod = (PTxCore.CardEntryMethod)tagsObj.GetIntValue(TagsObject.Element.CARD_ENTRY_METHOD);
                            // Verified by PIN
                            if (((cvmHex[0] & 0x3F) == 0x01 || (cvmHex[0] & 0x3F) == 0x02 || (cvmHex[0] & 0x3F) == 0x04) || (tagsObj.GetStringValue(TagsObject.Element.PIN_BLOCK).Length > 0))
                            {
                                receipt += FormatLine("<br /><center>" + Message.GetReceiptText(Message.ReceiptMessageID.VERIFIED_BY_PIN, _receiptLanguage));
                                receipt += FormatLine(tagsObj.GetStringValue(TagsObject.Element.t5F20_CARDHOLDER_NAME) + "<br />");
                            }
                            // EMV chip with no CVM and terminal configured to always print signature line for NO CVM
                            else if ((cvmHex[0] & 0x3F) == 0x1F && cardEntryMethod == PTxCore.CardEntryMethod.EmvInserted && _configObj.Receipt.PrintSignatureLineForEmvNoCvm)
                            {
                                // A masked value of 0x1F prints a signature line only for an
                                // inserted chip card with PrintSignatureLineForEmvNoCvm enabled.
                                // For contactless, or with the setting off, the same value falls
                                // through to NO_SIGNATURE_REQUIRED.
                                signLine = "x";
                                // print long signature line followded by cardholder name
                                receipt += FormatLine("<br /><center>" + signLine.PadRight(ReceiptNormalFontWidth, '_') + "</center>");
                                receipt += FormatLine(tagsObj.GetStringValue(TagsObject.Element.t5F20_CARDHOLDER_NAME) + "<br />");
                            }
                            else
                            {
                                // print no signature required
                                receipt += FormatLine("<br /><center>" + Message.GetReceiptText(Message.ReceiptMessageID.NO_SIGNATURE_REQUIRED, _receiptLanguage) + "</center>");
                                // Every other case, including a zero first byte with no PIN block,
                                // prints no-signature-required.
                                receipt += FormatLine(tagsObj.GetStringValue(TagsObject.Element.t5F20_CARDHOLDER_NAME) + "<br />");
                            }
                        }
                    }
                }
            }
            // Spacer after a non-empty cardholder name. It is added for every copy and outcome,
            // including those that printed no verification rows.
            if (tagsObj.GetStringValue(TagsObject.Element.t5F20_CARDHOLDER_NAME).Length != 0)
                receipt += FormatLine("<br />");

            receipt += HtmlSectionFooter;
            return receipt;
        }

        /// <summary>
        /// Print the trailer part of the receipt.
        /// </summary>
        /// <param name="tagsObj"></param>
        /// <returns></returns>
        protected virtual string PrintTrailer(TagsObject tagsObj)
        {
            // Builds the response code, date and time, optional offline EMV dump, copy label and
            // configured trailer lines, then closes the receipt.
            if (tagsObj == null) throw new ArgumentNullException("tagsObj");
            // The response row shows the host response code and tag 8A joined by a slash, so "12"
            // and "34" give "12/34". An empty part leaves just the slash on that side.
            string receipt = HtmlSectionHeader;

            // Response code
            receipt += FormatSpreadLine(Message.GetReceiptText(Message.ReceiptMessageID.RESPONSE_CODE, _receiptLanguage), tagsObj.GetStringValue(TagsObject.Element.HOST_RESPONSE_CODE) + "/" + tagsObj.GetStringValue(TagsObject.Element.t8A_AUTH_RESPONSE_CODE));

            // Print date and time
            string txndate = tagsObj.GetStringValue(TagsObject.Element.t9A_TRANSACTION_DATE);
            // Date and time must each have at least six characters. They are printed as three
            // pairs, so "123456" becomes "12/34/56" and "12:34:56". Shorter values make Substring
            // throw ArgumentOutOfRangeException, which stops the whole receipt.
            string txntime = tagsObj.GetStringValue(TagsObject.Element.t9F21_TRANSACTION_TIME);
            receipt += FormatSpreadLine(String.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", txndate.Substring(0, 2), txndate.Substring(2, 2), txndate.Substring(4, 2)), String.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", txntime.Substring(0, 2), txntime.Substring(2, 2), txntime.Substring(4, 2)));

            // print EMV data if EMV offline transaction
            PTxCore.CardEntryMethod cardEntryMethod = (PTxCore.CardEntryMethod)tagsObj.GetIntValue(TagsObject.Element.CARD_ENTRY_METHOD);
            // The EMV data dump is printed only for an offline approval of an inserted chip card.
            // Online, contactless and declined transactions skip it.
            if (tagsObj.GetIntValue(TagsObject.Element.TXN_OUTCOME) == (int)PTxCore.TxnOutcome.ApprovedOffline && cardEntryMethod == PTxCore.CardEntryMethod.EmvInserted)
            {
                receipt += FormatLine("<br />");
                receipt += FormatLine("<h3><center>" + Message.GetReceiptText(Message.ReceiptMessageID.EMV_OFFLINE_DATA, _receiptLanguage) + "</center></h3>");
                // The terminal action codes come from the configured chip AID matching tag 4F. If
                // no AID matches, those three rows are left out, while the tag rows below are
                // always printed.
                PTxCoreConfigAid aid = _configObj.EMV.RetrieveAid(tagsObj.GetStringValue(TagsObject.Element.t4F_AID));
                if (aid != null)
                {
                    receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "TAC Default: {0}", aid.TACDefault));
                    receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "TAC Denial: {0}", aid.TACDenial));
                    receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "TAC Online: {0}", aid.TACOnline));
                }
                // Each tag value is printed as stored in the TagsObject, with no masking or
                // reformatting.
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 82: {0}", tagsObj.GetStringValue(TagsObject.Element.t82_AIP)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 84: {0}", tagsObj.GetStringValue(TagsObject.Element.t84_DEDICATED_FILENAME)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 95: {0}", tagsObj.GetStringValue(TagsObject.Element.t95_TVR)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9A: {0}", tagsObj.GetStringValue(TagsObject.Element.t9A_TRANSACTION_DATE)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9C: {0}", tagsObj.GetStringValue(TagsObject.Element.t9C_EMV_TXN_TYPE)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 5F2A: {0}", tagsObj.GetStringValue(TagsObject.Element.t5F2A_CURRENCY_CODE)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 5F34: {0}", tagsObj.GetStringValue(TagsObject.Element.t5F34_APP_PAN_SEQ_NUMBER)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F02: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F02_PRIMARY_AMOUNT)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F03: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F03_SECONDARY_AMOUNT)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F07: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F07_APPLICATION_USAGE_CONTROL)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F0D: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F0D_IAC_DEFAULT)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F0E: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F0E_IAC_DENIAL)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F0F: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F0F_IAC_ONLINE)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F09: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F09_ICC_APP_VERSION_NUMBER)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F10: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F10_ISSUER_APP_DATA)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F1A: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F1A_TERMINAL_COUNTRY_CODE)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F26: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F26_CRYPTOGRAM)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F27: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F27_CRYPTO_INFO_DATA)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F33: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F33_TERMINAL_CAPABILITIES)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F34: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F34_CVM)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F35: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F35_TERMINAL_TYPE)));
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F36: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F36_ATC)));
                // The line break is appended inside the formatted value, so it adds space after
                // the last dump row.
                receipt += FormatLine(String.Format(CultureInfo.InvariantCulture, "Tag 9F37: {0}", tagsObj.GetStringValue(TagsObject.Element.t9F37_UNPREDICTABLE_NUMBER) + "<br />"));
            }
            // Copy line and client copy lines
            if (_receiptType == PrinterEventType.ReceiptMerchantCopy)
                receipt += FormatLine("<br /><center><b>" + Message.GetReceiptText(Message.ReceiptMessageID.MERCHANT_COPY, _receiptLanguage) + "</b></center>");
            else
                receipt += FormatLine("<br /><center><b>" + Message.GetReceiptText(Message.ReceiptMessageID.CUSTOMER_COPY, _receiptLanguage) + "</b></center>");

            // print merchant defined trailer lines on customer copy receipt
            if (_receiptType == PrinterEventType.ReceiptCustomerCopy)
            {
                // Configured trailer lines appear only on the customer copy. The copy label above
                // prints CUSTOMER_COPY for any type other than the merchant copy.
                receipt += FormatLine("<br /><center>" + _configObj.Receipt.TrailerLine1 + "</center>");
                receipt += FormatLine("<center>" + _configObj.Receipt.TrailerLine2 + "</center>");
            }

            // Closes this last section directly instead of with HtmlSectionFooter, adding a
            // left-aligned horizontal rule 450 wide that ends the receipt.
            receipt += "</table></html><hr align=left width=450>";
            return receipt;
        }

        #region ----------------------- Helper Methods -----------------------

        /// <summary>
        /// Every approved outcome, online, offline, merchant stand-in or partial.
        /// </summary>
        private static bool IsApproved(PTxCore.TxnOutcome txnOutcome)
        {
            return txnOutcome == PTxCore.TxnOutcome.ApprovedOffline || txnOutcome == PTxCore.TxnOutcome.ApprovedOnline ||
                   txnOutcome == PTxCore.TxnOutcome.ApprovedMerchantStandin || txnOutcome == PTxCore.TxnOutcome.ApprovedPartial;
        }

        protected string GetAmountString(int amount)
        {
            // Uses the merchant's configured currency code for every amount, so all amount rows
            // share one format regardless of receipt language.
            return LanguageUtils.GetAmountString(amount, _configObj.Merchant.CurrencyCode);
        }

        /// <summary>
        /// Helper method to format a string as a full-width table row
        /// </summary>
        protected string FormatLine(string text)
        {
            // A single cell spanning both columns, so full-width rows line up with the two-cell
            // rows from FormatSpreadLine. The text is inserted as given, which is why callers pass
            // heading, centre and break tags directly.
            return "<tr><td colspan = 2>" + text + "</td></tr>";
        }

        /// <summary>
        /// Helper method to format a string with total fixe width spread between 2 values
        /// e.g. "Thank you        Merci"
        /// </summary>
        protected string FormatSpreadLine(string text1, string text2)
        {
            // A left cell and a right-aligned right cell. The spacing comes from the section
            // table's width rather than from padding, so neither text is padded or cut to a fixed
            // character count.
            return "<tr><td>" + text1 + "</td><td align=\"right\">" + text2 + "</td></tr>";
        }

        #endregion
    }
}
