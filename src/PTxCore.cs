using System;
using System.ComponentModel;
using System.Globalization;

namespace TELNOVO.PaymentTransactionEngine
{
    public class PTxCore
    {
        public enum AvsResult
        {
            [Description("None")]
            None = 0,
            [Description("Retry")]
            Retry = 1,
            [Description("Not Supported")]
            NotSupported = 2,
            [Description("Not Checked")]
            NotChecked = 3,
            [Description("No Match")]
            NoMatch = 4,
            [Description("Match")]
            Match = 5,
            [Description("Zip Code Match - Address Not Checked")]
            ZipMatchAddressNotChecked = 6,
            [Description("Zip Code Match - Address Did Not Match")]
            ZipMatchAddressNoMatch = 7,
            [Description("Zip Code Did Not Match - Address Matched")]
            ZipNoMatchAddressMatch = 8,
            [Description("Zip Code Not Checked - Address Matched")]
            ZipNotCheckedAddressMatch = 9,
            [Description("Error")]
            Error = 10,
        }
        public enum CardBrand
        {
            [Description("Unknown")]
            Unknown = 0,
            [Description("Visa")]
            Visa = 1,
            [Description("Visa Debit")]
            VisaDebit = 2,
            [Description("MasterCard")]
            MasterCard = 3,
            [Description("MasterCard Maestro")]
            MasterCardMaestro = 4,
            [Description("American Express")]
            Amex = 5,
            [Description("Discover")]
            Discover = 6,
            [Description("DinersClub")]
            DinersClub = 7,
            [Description("JCB")]
            JCB = 8,
            [Description("PayPal")]
            PayPal = 9,
            [Description("Interac")]
            Interac = 10,
            [Description("Union Pay")]
            UnionPay = 11,
            [Description("Debit Network Alliance")]
            DebitNetworkAlliance = 12,
            [Description("Generic Debit")]
            GenericDebit = 13,
            [Description("EBT")]
            EBT = 14,
            [Description("Proprietary Card")]
            ProprietaryCard = 15,
        }
        public enum CardEntryMethod
        {
            [Description("Not Entered")]
            NotEntered = 0,
            [Description("Manual")]
            Manual = 1,
            [Description("MSR")]
            Msr = 2,
            [Description("MSR Contactless")]
            MsrContactless = 3,
            [Description("EMV Inserted")]
            EmvInserted = 4,
            [Description("EMV Contactless")]
            EmvContactless = 5,
        }
        public enum CountryCode
        {
            [Description("Brazil - 076")]
            Brazil076 = 76,
            [Description("Canada - 124")]
            Canada124 = 124,
            [Description("Israel - 376")]
            Israel376 = 376,
            [Description("Mexico - 484")]
            Mexico484 = 484,
            [Description("United Kingdom - 826")]
            UnitedKingdom826 = 826,
            [Description("USA - 840")]
            Usa840 = 840,
        }
        public enum CurrencyCode
        {
            [Description("Australian Dollar - 036")]
            AustralianDollar036 = 36,
            [Description("Canadian Dollar - 124")]
            CanadianDollar124 = 124,
            [Description("Danish Krone - 208")]
            DanishKrone208 = 208,
            [Description("Hong Kong Dollar - 344")]
            HongKongDollar344 = 344,
            [Description("Indian Rupee - 356")]
            IndianRupee356 = 356,
            [Description("Israeli Shekel - 376")]
            IsraeliShekel376 = 376,
            [Description("Japanese Yen - 392")]
            JapaneseYen392 = 392,
            [Description("Jordanian Dinar - 400")]
            JordanianDinar400 = 400,
            [Description("Mexican Peso - 484")]
            MexicanPeso484 = 484,
            [Description("Norwegian Krone - 578")]
            NorwegianKrone578 = 578,
            [Description("Singapore Dollar - 702")]
            SingaporeDollar702 = 702,
            [Description("South African Rand - 710")]
            SouthAfricanRand710 = 710,
            [Description("Swedish Krona - 752")]
            SwedishKrona752 = 752,
            [Description("Swiss Franc - 756")]
            SwissFranc756 = 756,
            [Description("Egyptian Pound - 818")]
            EgyptianPound818 = 818,
            [Description("Great Britain Pound - 826")]
            GreatBritainPound826 = 826,
            [Description("USA Dollar - 840")]
            UsaDollar840 = 840,
            [Description("Turkish Lira - 949")]
            TurkishLira949 = 949,
            [Description("Euro - 978")]
            Euro978 = 978,
            [Description("Brazilian Real - 986")]
            BrazilianReal986 = 986,
        }
        public enum CvvPresence
        {
            [Description("Not Enabled")]
            NotEnabled = 0,
            [Description("Not Provided")]
            NotProvided = 1,
            [Description("Present")]
            Present = 2,
            [Description("Illegible")]
            Illegible = 3,
            [Description("Not Imprinted")]
            NotImprinted = 4,
        }
        public enum CvvResult
        {
            [Description("None")]
            None = 0,
            [Description("Unknown")]
            Unknown = 1,
            [Description("Not supported")]
            NotSupported = 2,
            [Description("Not Checked")]
            NotChecked = 3,
            [Description("No Match")]
            NoMatch = 4,
            [Description("Match")]
            Match = 5,
        }
        public enum DebitAccountType
        {
            [Description("Checking")]
            Checking = 0,
            [Description("Savings")]
            Savings = 1,
            [Description("Default")]
            Default = 2,
        }
        public enum DeviceConnectionType
        {
            [Description("Serial Port")]
            SerialPort = 0,
            [Description("Ethernet")]
            Ethernet = 1,
            [Description("USB HID")]
            UsbHid = 2,
            [Description("BlueTooth")]
            BlueTooth = 3
        }
        public enum E2EEMode
        {
            [Description("Not Enabled")]
            NotEnabled = 0,
            [Description("Ingenico KME")]
            IngenicoKME = 1,
            [Description("Ingenico IngeCrypt")]
            IngenicoIngeCrypt = 2,
            [Description("Ingenico RSA OAEP")]
            IngenicoOAEP = 3,
            [Description("Verifone VSP")]
            VerifoneVSP = 4,
            [Description("Verifone VSD ADE")]
            VerifoneVSD_ADE = 5,
            [Description("Voltage")]
            Voltage = 6
        }
        public enum EbtAccountType
        {
            [Description("Food Stamp")]
            FoodStamp = 0,
            [Description("Cash Benefit")]
            CashBenefit = 1,
        }
        public enum EmvTxnData
        {
            [Description("None")]
            None = -1,
            [Description("Partial")]
            Partial = 0,
            [Description("Full")]
            Full = 1,
        }
        public enum Fallback
        {
            [Description("None")]
            None = -1,
            [Description("Brand Not Present")]
            BrandNotPresent = 0,
            [Description("Technical")]
            Technical = 1,
        }
        public enum HostResult
        {
            [Description("None")]
            None = -1,
            [Description("Connection Error")]
            ConnectionError = 0,
            [Description("Approved")]
            Approved = 1,
            [Description("Approved Partial")]
            ApprovedPartial = 2,
            [Description("Declined")]
            Declined = 3,
            [Description("Declined - Allow Other Interface")]
            DeclinedAllowOtherInterface = 4,
            [Description("Reversal")]
            Reversal = 5,
            [Description("Pending Reversal Failed")]
            PendingReversalFailed = 6,
            [Description("Admin Completed")]
            AdminCompleted = 7,
            [Description("Admin Out-of-Balance")]
            AdminOutOfBalance = 8,
        }
        public enum KeyManagement
        {
            [Description("None")]
            None = 0,
            [Description("DUKPT")]
            DUKPT = 1,
            [Description("MasterSession")]
            MasterSession = 2,
        }
        public enum Language
        {
            [Description("English")]
            English = 0,
            [Description("Francais")]
            French = 1,
            [Description("Hebrew")]
            Hebrew = 2,
        }
        public enum ReversalType
        {
            [Description("None")]
            None = 0,
            [Description("Merchant Initiated Reversal")]
            MerchantInitiated = 1,
            [Description("Timeout Reversal")]
            Timeout = 2,
            [Description("Concentrator Reversal")]
            Concentrator = 3,
            [Description("MAC Reversal")]
            MAC = 4,
            [Description("Decryption Reversal")]
            Decryption = 5,
            [Description("Chip Error Reversal")]
            ChipError = 6,
            [Description("Chip Decline Reversal")]
            ChipDecline = 7,
            [Description("Pending Reversal")]
            Pending = 8,
        }
        public enum TxnClass
        {
            [Description("NotSet")]
            NotSet = -1,
            [Description("Admin")]
            Admin = 0,
            [Description("Credit")]
            Credit = 1,
            [Description("Debit")]
            Debit = 2,
            [Description("EBT")]
            EBT = 3,
            [Description("Giftcard")]
            GiftCard = 4,
            [Description("Prompt for Credit/Debit")]
            PromptCreditDebit = 5,
        }
        public enum TxnOutcome
        {
            [Description("Not Completed")]
            NotCompleted = 0,
            [Description("Not Completed - Card Removed")]
            NotCompletedCardRemoved = 1,
            [Description("Not Completed - Use Other Card")]
            NotCompletedUseOtherCard = 2,
            [Description("Approved Online")]
            ApprovedOnline = 3,
            [Description("Approved Offline")]
            ApprovedOffline = 4,
            [Description("Approved with Merchant Stand-in")]
            ApprovedMerchantStandin = 5,
            [Description("Approved for a Partial Amount")]
            ApprovedPartial = 6,
            [Description("Declined Online")]
            DeclinedOnline = 7,
            [Description("Declined Offline")]
            DeclinedOffline = 8,
            [Description("Declined - Chip Reversal")]
            DeclinedChipReversal = 9,
            [Description("Declined - User Other Interface")]
            DeclinedUseOtherInterface = 10,
            [Description("Admin Completed")]
            AdminCompleted = 11,
            [Description("Admin Out-of-Balance")]
            AdminOutOfBalance = 12,
            [Description("PIN Operation Successful")]
            PINOperationSuccessful = 13,
        }
        public enum TxnStatus
        {
            [Description("Ok")]
            OK = 0,
            [Description("Transaction Error")]
            TransactionError = 1,
            [Description("Transaction Cancelled")]
            TransactionCancelled = 2,
            [Description("User Cancelled")]
            UserCancelled = 3,
            [Description("User Timeout")]
            UserTimeout = 4,
            [Description("User Card Removed")]
            UserCardRemoved = 5,
            [Description("User Retries Exceeded")]
            UserRetriesExceeded = 6,
            [Description("PINPad Timeout")]
            PINPadTimeout = 7,
            [Description("PINPad Communication Error")]
            PINPadCommsError = 8,
            [Description("PINPad Message Error")]
            PINPadMessageError = 9,
            [Description("PINPad Not Initialized")]
            PINPadNotInitialized = 10,
            [Description("PINPad Card Read Error")]
            PINPadCardReadError = 11,
            [Description("Host Message Error")]
            HostMessageError = 12,
            [Description("Host Configuration Error")]
            HostConfigError = 13,
            [Description("Host Key Error")]
            HostKeyError = 14,
            [Description("Host Connection Error")]
            HostConnectError = 15,
            [Description("Host Transmit Error")]
            HostTransmitError = 16,
            [Description("Host Receive Error")]
            HostReceiveError = 17,
            [Description("Host Timeout")]
            HostTimeout = 18,
            [Description("PIN Verificaiton Not Supported by Card")]
            PINVerificationNotSupportedByCard = 19,
            [Description("PIN Verification Failed")]
            PINVerificationFailed = 20,
        }
        public enum TxnType
        {
            [Description("Purchase")]
            Purchase = 0,
            [Description("Return")]
            Return = 1,
            [Description("Void Purchase")]
            VoidPurchase = 2,
            [Description("Void Return")]
            VoidReturn = 3,
            [Description("PreAuth")]
            PreAuth = 4,
            [Description("Void PreAuth")]
            VoidPreAuth = 5,
            [Description("Completion")]
            Completion = 6,
            [Description("Auth Only")]
            AuthOnly = 7,
            [Description("Force-Post Purchase")]
            ForcePostPurchase = 8,
            [Description("Telephone Authorized Purchase")]
            TelephoneAuthorizedPurchase = 9,
            [Description("Mail-Order / Telephone Purchase")]
            MailOrderTelephoneOrderPurchase = 10,
            [Description("Recurring Purchase")]
            RecurringPurchase = 11,
            [Description("Floor Limit Purchase")]
            FloorLimitPurchase = 12,
            [Description("Adjustment")]
            Adjustment = 13,
            [Description("Cash Advance")]
            CashAdvance = 14,
            [Description("Balance Inquiry")]
            BalanceInquiry = 15,
            [Description("Card Verify / AVS Inquiry")]
            CardVerifyAvsInquiry = 16,
            [Description("Voucher Clear Purchase")]
            VoucherClearPurchase = 17,
            [Description("Discharge")]
            Discharge = 18,
            [Description("Host Parameter Download")]
            HostParameterDownload = 19,
            [Description("Key Request")]
            KeyRequest = 20,
            [Description("Settlement")]
            Settlement = 21,
            [Description("PIN Verify")]
            PINVerify = 22,
            [Description("PIN Set")]
            PINSet = 23,
            [Description("PIN Change")]
            PINChange = 24,
        }

        /// <summary>
        /// Decides cashback only from the transaction class, entry method, type and card data
        /// already stored in the tags. Any entry method not handled below, such as contactless,
        /// always ends in false.
        /// </summary>
        public static bool IsCashbackAllowed(TagsObject tagsObj, PTxCoreConfig configObj)
        {
            // Check if cashback is allowed at the Terminal level
            TxnClass txnClass = (TxnClass)tagsObj.GetIntValue(TagsObject.Element.TXN_CLASS);
            // The terminal switches are checked first, so a disabled class is refused before any
            // card data is read. EBT and other classes have no terminal switch here.
            if (txnClass == TxnClass.Debit && !configObj.Terminal.EnableDebitCashback)
                return false;
            if (txnClass == TxnClass.Credit && !configObj.Terminal.EnableCreditCashback)
                return false;
            CardEntryMethod cardEntryMethod = (CardEntryMethod)tagsObj.GetIntValue(TagsObject.Element.CARD_ENTRY_METHOD);
            TxnType txnType = (TxnType)tagsObj.GetIntValue(TagsObject.Element.TXN_TYPE);
            // Keyed and swiped cards carry no usage control data, so only the transaction class
            // and type decide. Credit never gets cashback on this path, even when credit cashback
            // is enabled.
            if (cardEntryMethod == CardEntryMethod.Manual || cardEntryMethod == CardEntryMethod.Msr)
            {
                if (txnClass == TxnClass.Debit && txnType == TxnType.Purchase)
                    return true;
                // EBT cashback needs the cash benefit account. A food stamp account on the same
                // purchase is refused.
                if (txnClass == TxnClass.EBT && txnType == TxnType.Purchase && tagsObj.GetIntValue(TagsObject.Element.EBT_ACCOUNT_TYPE) == (int)EbtAccountType.CashBenefit)
                    return true;
            }
            else if (cardEntryMethod == CardEntryMethod.EmvInserted)
            {
                // Chip cashback is only considered for a plain purchase.
                if (txnType != TxnType.Purchase)
                    return false;
                // For the Interac card brand, cashback is allowed for all debit cards by default.
                if (tagsObj.GetIntValue(TagsObject.Element.CARD_BRAND) == (int)CardBrand.Interac)
                    return true;
                // Without an issuer country code (tag 5F28) cashback is not allowed.
                int t5F28_IssuerCountryCode = tagsObj.GetIntValue(TagsObject.Element.t5F28_ISSUER_COUNTRY_CODE);
                // A negative value means the issuer country code was not read from the card.
                if (t5F28_IssuerCountryCode < 0)
                    return false;
                // Byte 1 of the application usage control holds the cashback bits: 0x80 for
                // domestic and 0x40 for international. With fewer than two bytes neither bit can
                // be read, so the method falls through to false.
                byte[] t9F07_ApplicationUsageControl = B2Utilities.StringToHexArray(tagsObj.GetStringValue(TagsObject.Element.t9F07_APPLICATION_USAGE_CONTROL));
                // Without the application usage control (tag 9F07) cashback is not allowed.
                if (t9F07_ApplicationUsageControl.Length >= 2)
                {
                    // Domestic means the card's issuer country equals the merchant's configured
                    // country number, for example 840 on both sides.
                    if (t5F28_IssuerCountryCode == (int)configObj.Merchant.CountryCode)
                    {
                        // The card is domestic.
                        // Domestic cashback is allowed on the card.
                        if ((t9F07_ApplicationUsageControl[1] & 0x80) != 0)
                            return true;
                    }
                    else
                    {
                        // The card is international.
                        // International cashback is allowed on the card.
                        if ((t9F07_ApplicationUsageControl[1] & 0x40) != 0)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the cashback to the authorization amount, so this must run once per transaction. A
        /// second call would count the cashback twice. For example, an amount of 1000 with cashback
        /// 500 becomes 1500.
        /// </summary>
        public static void SetCashbackAmount(int cashbackAmount, TagsObject tagsObj)
        {
            // Zero or negative cashback leaves both the cashback tag and the authorization amount
            // untouched.
            if (cashbackAmount <= 0)
                return;
            tagsObj.SetIntValue(TagsObject.Element.CASHBACK_AMOUNT, cashbackAmount);
            int authAmount = tagsObj.GetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT);
            tagsObj.SetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT, cashbackAmount + authAmount);
        }

        /// <summary>
        /// Only the terminal switch is consulted. The tags are not read.
        /// </summary>
        public static bool IsTipPromptAllowed(TagsObject tagsObj, PTxCoreConfig configObj)
        {
            // Check if tip prompt is allowed at the Terminal level
            if (!configObj.Terminal.EnableTipPrompt)
                return false;
            return true;
        }

        /// <summary>
        /// Works like SetCashbackAmount. Tip 200 on an amount of 1000 gives 1200, and calling it
        /// twice adds the tip twice. When both are used, the authorization amount ends up as the
        /// base plus cashback plus tip.
        /// </summary>
        public static void SetTipAmount(int tipAmount, TagsObject tagsObj)
        {
            if (tipAmount <= 0)
                return;
            tagsObj.SetIntValue(TagsObject.Element.TIP_AMOUNT, tipAmount);
            int authAmount = tagsObj.GetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT);
            tagsObj.SetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT, tipAmount + authAmount);
        }

        /// <summary>
        /// Luhn check over a string of digits. Characters that are not digits are not rejected and
        /// are simply used as offsets from '0'. A null pan throws.
        /// </summary>
        public static bool Mod10Check(string pan)
        {
            // The length of 0 should be enforce before this function is called so this check is just a sanity check.
            if (pan.Length < 2)
                return false;

            // Set the index to the rightmost digit.
            char[] cardPan = pan.ToCharArray();
            // Walking from the rightmost digit, the first digit keeps single weight and every
            // second one is doubled. Example: for "79927398713" the sum is 70, which passes.
            int sum = 0;
            int index = pan.Length - 1;
            while (true)
            {
                // Add the rightmost digit (single weight).
                sum += cardPan[index] - '0';
                // The digit count can be odd or even, so the loop can exit after either the single
                // or the doubled step.
                if (--index < 0)
                    break;
                // Double every second digit from the right.
                int i = (cardPan[index] - '0') * 2;
                // For a sum >= 10 the two digits of the result are added together.
                if (i > 9)
                    i -= 9;
                // Subtracting 9 gives the same result as adding the two digits of the doubled
                // value. For example, 8 doubled is 16, and 16 minus 9 is 7, which equals 1 + 6.
                sum += i;
                if (--index < 0)
                    break;
            }

            // The sum modulo 10 has to be zero.
            if (sum % 10 == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Returns true when the YYMM value falls between the current month and the current month
        /// plus 20 years, excluding that last month. The check uses the local clock.
        /// </summary>
        public static bool ExpiryDateCheck(string expiryDate)
        {
            // The length of 4 should be enforce before this function is called so this check is just a sanity check.
            if (expiryDate.Length != 4)
                return false;

            // Expiry date is of the format YYMM where YY is the two digit year and MM is the two digit month.
            // Valid date range is today's year and month (no day) to today's year plus 20 years
            // A card without an Expiry date is not legal.
            int yearNow = DateTime.Now.Year;
            // The year and month are read in two separate calls to DateTime.Now, which can give an
            // inconsistent pair if the month rolls over between the calls.
            int monthNow = DateTime.Now.Month;
            // A two-digit year is always placed in the 2000s. Text that is not numeric makes
            // Convert throw instead of returning false.
            int expYear = 2000 + Convert.ToInt16(expiryDate.Substring(0, 2), CultureInfo.InvariantCulture);
            // The month value itself is not range-checked. Something like "13" is only compared
            // against the current month.
            int expMonth = Convert.ToInt16(expiryDate.Substring(2, 2), CultureInfo.InvariantCulture);
            if (expYear > yearNow)
            {
                // Any year strictly inside the 20-year window is accepted no matter what the month
                // is.
                if (expYear < yearNow + 20) // Expiry needs to be less than 20 years from today.
                    return true;
                // In the final year, only months before the current month are accepted. For
                // example, if it is now month 6, year+20 month 05 passes but month 06 fails.
                if (expYear == yearNow + 20 && expMonth < monthNow)
                    return true;
            }
            else if(expYear == yearNow && expMonth >= monthNow)
                return true;

            return false;
        }

        /// <summary>
        /// Technical fallback is permitted unless the terminal disables it or a configured AID
        /// explicitly disables it. When the AID is missing or unknown, the terminal setting
        /// decides.
        /// </summary>
        public static bool IsTechnicalFallbackAllowed(TagsObject tagsObj, PTxCoreConfig configObj)
        {
            if (!configObj.EMV.EnableTechnicalFallback)
                return false; // Technical fallback is not enabled, so card is rejected.

            string aid = tagsObj.GetStringValue(TagsObject.Element.t4F_AID);
            if (aid == null || aid.Length == 0)
                return true; // No AID, so technical fallback is allowed.

            // The AID lookup is only reached when a non-empty AID is present.
            PTxCoreConfigAid aidObj = configObj.EMV.RetrieveAid(aid);
            if (aidObj == null)
                return true; // No AID entry, so technical fallback is allowed.

            return aidObj.EnableFallback;
        }

        /// <summary>
        /// Lists the class and type combinations that are treated as SAF transactions. Any other
        /// class, including EBT and gift card, always returns false.
        /// </summary>
        public static bool IsSafTransaction(TxnType txnType, TxnClass txnClass)
        {
            if (txnClass == TxnClass.Credit)
            {
                if (txnType == TxnType.TelephoneAuthorizedPurchase || txnType == TxnType.Completion ||
                    txnType == TxnType.Return || txnType == TxnType.VoidPurchase ||
                    txnType == TxnType.VoidReturn || txnType == TxnType.VoidPreAuth)
                    return true;                
            }
            else if (txnClass == TxnClass.Debit)
            {
                if (txnType == TxnType.Completion || txnType == TxnType.VoidPreAuth)
                    return true;
            }
	        return false;
        }

        /// <summary>
        /// Signature override is allowed when the authorization amount is at or below the
        /// configured limit. For swiped or keyed cards the limit comes from the BIN table entry.
        /// For inserted chip cards it comes from the AID entry. Contactless chip cards always
        /// return false here.
        /// </summary>
        public static bool IsSignatureOverrideAllowed(PTxCoreConfig configObj, TagsObject tagsObj)
        {
            CardEntryMethod cardEntryMethod = (CardEntryMethod)tagsObj.GetIntValue(TagsObject.Element.CARD_ENTRY_METHOD);
            if (cardEntryMethod == CardEntryMethod.Manual || cardEntryMethod == CardEntryMethod.Msr || cardEntryMethod == CardEntryMethod.MsrContactless)
            {
                // A negative index means no BIN range matched, and in that case override is
                // refused.
                int binRange = configObj.GetBinRange(tagsObj.GetStringValue(TagsObject.Element.t5A_APP_PAN));
                // The amount checked is the full authorization amount, which already includes any
                // cashback or tip added earlier.
                if (binRange >= 0 && tagsObj.GetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT) <= configObj.BinTable[binRange].OverrideSignatureCvmLimit)
                    return true;
            }
            else if (cardEntryMethod == CardEntryMethod.EmvInserted)
            {
                PTxCoreConfigAid aidConfig = configObj.EMV.RetrieveAid(tagsObj.GetStringValue(TagsObject.Element.t4F_AID));
                if (aidConfig != null && tagsObj.GetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT) <= aidConfig.OverrideSignatureCvmLimit)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Decides whether the full EMV tag set is sent. The rules are tested in order, and the
        /// first one that matches decides the result.
        /// </summary>
        public static bool IsFullEmvDataTransaction(TxnType txnType, string aid)
        {
            // Full tag set transactions for all EMV brands.
            if (txnType == TxnType.AuthOnly || txnType == TxnType.PreAuth ||
                txnType == TxnType.Purchase || txnType == TxnType.CashAdvance ||
                txnType == TxnType.PINSet || txnType == TxnType.PINChange ||
                txnType == TxnType.PINVerify)
                return true;

            // Full tag set transactions for Interac.
            if (aid.Substring(0, 10) == "A000000277")
                return true;

            // Return transactions only for these MasterCard products.
            if (aid.Length >= 14 && aid.Substring(0, 14) == "A0000000043060")
                return txnType == TxnType.Return;
            // The prefix checks only pass when the AID has at least 14 characters, so shorter AIDs
            // move on to the following rules.
            if (aid.Length >= 14 && aid.Substring(0, 14) == "A0000000042203")
                return txnType == TxnType.Return;

            // Full tag set transactions for this Visa debit product.
            if (aid.Length >= 14 && aid.Substring(0, 14) == "A0000000033010")
                return true;

            // Full tag set transactions for all generic debit products.
            if (aid.Substring(0, 10) == "A000000098")
                return true;

            // Full tag set transactions for all UnionPay products except for return and void transactions.
            if (aid.Length >= 10 && aid.Substring(0, 10) == "A000000333")
            {
                // For this prefix, purchase and the other types in the first rule have already
                // returned true. The switch only affects the remaining types.
                switch (txnType)
                {
                    case TxnType.Return:
                    case TxnType.VoidPurchase:
                    case TxnType.VoidReturn:
                    case TxnType.VoidPreAuth:
                        return false;
                }
                return true;
            }
            
            // Partial tag set transactions for all other brands.
            return false;
        }

        /// <summary>
        /// Works out the card brand, writes it to the CARD_BRAND tag and returns it. Some of the
        /// early returns leave the tag unwritten.
        /// </summary>
        public static CardBrand SetCardBrand(PTxCoreConfig configObj, TagsObject tagsObj)
        {
            CardBrand cardBrand = CardBrand.Unknown;
            // With the EBT product, the card brand might not be present on the card so the card brand must be set locally.
            CardEntryMethod cardEntryMethod = (CardEntryMethod)tagsObj.GetIntValue(TagsObject.Element.CARD_ENTRY_METHOD);
            // The EBT class takes precedence over both the AID and the BIN.
            if (tagsObj.GetIntValue(TagsObject.Element.TXN_CLASS) == (int)TxnClass.EBT)
                cardBrand = CardBrand.EBT;
            // All EMV cards can be identified by their application identifiers.
            else if (cardEntryMethod == CardEntryMethod.EmvInserted || cardEntryMethod == CardEntryMethod.EmvContactless)
            {
                string aid = tagsObj.GetStringValue(TagsObject.Element.t4F_AID);
                // The first 10 characters of the AID are used for matching, so any AID shorter
                // than that is Unknown, and the tag is left unset.
                if (aid.Length < 10)
                    return CardBrand.Unknown;
                // An AID that is listed in neither the contact nor the contactless configuration
                // counts as Unknown, even when its prefix is recognized.
                if (configObj.EMV.RetrieveAid(aid) == null && configObj.Contactless.RetrieveAid(aid) == null)
                    return CardBrand.Unknown;
                // A prefix that is not listed leaves the brand Unknown, but that Unknown value is
                // still written to the tag.
                switch (aid.Substring(0, 10))
                {
                    case "A000000003":
                        // This reads characters 10 to 13, so an AID of 10 to 13 characters makes
                        // Substring throw.
                        if (aid.Substring(10, 4) == "3010")
                            cardBrand = CardBrand.VisaDebit;
                        else
                            cardBrand = CardBrand.Visa;
                        break;
                    case "A000000098":
                        cardBrand = CardBrand.GenericDebit;
                        break;
                    case "A000000004":
                        // Two product suffixes under this prefix map to brands other than
                        // MasterCard, and both have to be tested before the default.
                        if (aid.Substring(10, 4) == "3060")
                            cardBrand = CardBrand.MasterCardMaestro;
                        else if (aid.Substring(10, 4) == "2203")
                            cardBrand = CardBrand.GenericDebit;
                        else
                            cardBrand = CardBrand.MasterCard;
                        break;
                    case "A000000152":
                        cardBrand = CardBrand.Discover;
                        break;
                    case "A000000025":
                        cardBrand = CardBrand.Amex;
                        break;
                    case "A000000065":
                        cardBrand = CardBrand.JCB;
                        break;
                    case "A000000277":
                        cardBrand = CardBrand.Interac;
                        break;
                    case "A000000333":
                        cardBrand = CardBrand.UnionPay;
                        break;
                    case "A000000620":
                        cardBrand = CardBrand.DebitNetworkAlliance;
                        break;
                }
            }
            // MSR cards need to be looked up by BIN to determine the card brand.
            else if (cardEntryMethod == CardEntryMethod.Manual || cardEntryMethod == CardEntryMethod.Msr || cardEntryMethod == CardEntryMethod.MsrContactless)
            {
                // The first 10 digits are needed for the BIN lookup. Shorter PANs return Unknown
                // without writing the tag.
                string pan = tagsObj.GetStringValue(TagsObject.Element.t5A_APP_PAN);
                if (pan.Length < 10)
                    return CardBrand.Unknown;
                int idx = configObj.GetBinRange(pan);
                if (idx < 0) // No BIN range entry, so card brand is UNKNOWN.
                    return CardBrand.Unknown;
                cardBrand = configObj.BinTable[idx].CardBrand;
            }
            tagsObj.SetIntValue(TagsObject.Element.CARD_BRAND, (int)cardBrand);
            return cardBrand;
        }

        /// <summary>
        /// Sets TXN_CLASS from the card data when it has not already been set. It returns false
        /// when the card cannot be classified or is not allowed.
        /// </summary>
        public static bool SetTxnClass(PTxCoreConfig configObj, TagsObject tagsObj)
        {
            // TxnClass will already be set for EBT transactions if the f10 command was used.
            if (tagsObj.GetIntValue(TagsObject.Element.TXN_CLASS) != (int)TxnClass.NotSet)
                return true;
            CardEntryMethod cardEntryMethod = (CardEntryMethod)tagsObj.GetIntValue(TagsObject.Element.CARD_ENTRY_METHOD);
            if (cardEntryMethod == CardEntryMethod.EmvInserted)
            {
                PTxCoreConfigAid aidConfig = configObj.EMV.RetrieveAid(tagsObj.GetStringValue(TagsObject.Element.t4F_AID));
                if (aidConfig == null)
                    return false;
                // Inserted chip cards use the contact AID table, and contactless cards use the
                // contactless table.
                tagsObj.SetIntValue(TagsObject.Element.TXN_CLASS, (int)aidConfig.CardType);
            }
            else if (cardEntryMethod == CardEntryMethod.EmvContactless)
            {
                PTxCoreConfigContactlessAid aidConfig = configObj.Contactless.RetrieveAid(tagsObj.GetStringValue(TagsObject.Element.t4F_AID));
                if (aidConfig == null)
                    return false;
                tagsObj.SetIntValue(TagsObject.Element.TXN_CLASS, (int)aidConfig.CardType);                
            }
            else if (cardEntryMethod == CardEntryMethod.Manual)
            {
                // Cashier can select EBT_FS from editing a balance inquiry transaction.
                if (tagsObj.GetIntValue(TagsObject.Element.TXN_CLASS) == (int)TxnClass.EBT)
                    return true;
                string pan = tagsObj.GetStringValue(TagsObject.Element.t5A_APP_PAN);
                if (pan.Length < 10)
                    return false;
                int idx = configObj.GetBinRange(pan);
                if (idx < 0) // No BIN range entry, so transaction is rejected.
                    return false;

                // A manually entered card cannot be processed as debit.
                TxnClass txnClass = configObj.BinTable[idx].CardType;
                // Debit is refused for keyed cards. In that case TXN_CLASS stays NotSet.
                if (txnClass == TxnClass.Debit)
                    return false;
                tagsObj.SetIntValue(TagsObject.Element.TXN_CLASS, (int)txnClass);
            }
            else if (cardEntryMethod == CardEntryMethod.Msr || cardEntryMethod == CardEntryMethod.MsrContactless)
            {
                if (tagsObj.GetIntValue(TagsObject.Element.TXN_CLASS) == (int)TxnClass.EBT)
                    return true;
                string pan = tagsObj.GetStringValue(TagsObject.Element.t5A_APP_PAN);
                if (pan.Length < 10)
                    return false;
                int idx = configObj.GetBinRange(pan);
                if (idx < 0) // No BIN range entry, so transaction is rejected.
                    return false;
                TxnClass txnClass = configObj.BinTable[idx].CardType;
                // For swiped cards the BIN entry's class is used without any filtering, so debit
                // is allowed here.
                tagsObj.SetIntValue(TagsObject.Element.TXN_CLASS, (int)txnClass);
            }
            else
                return false;

            return true;
        }

        // Set the Terminal Risk Management Data according to Mastercard definition.
        // This function expects that the terminal capabilities are checked before sending the transaction to the card.
        public static string SetMasterCardTermRiskMgmtData(string contactTerminalCapabilities, string contactlessTerminalCapabilities, PTxCoreConfigContactlessAid aid)
        {
            // Both capability strings must decode to at least two bytes, otherwise the index into
            // byte 1 throws.
            byte[] contactTermCapabilities = B2Utilities.StringToHexArray(contactTerminalCapabilities);
            byte[] contactlessTermCapabilities = B2Utilities.StringToHexArray(contactlessTerminalCapabilities);

            // There can be up to 8 bytes but the last bytes are proprietary data so only the first bytes are set.
            byte[] termRiskMgmtData = new byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
            // Byte 0 takes the contactless capability bits at the same positions as in the input.
            // Bit 0x04 is set from the mobile device CVM setting instead.
            if ((contactlessTermCapabilities[1] & 0x40) != 0)
                termRiskMgmtData[0] |= 0x40;
            if ((contactlessTermCapabilities[1] & 0x20) != 0)
                termRiskMgmtData[0] |= 0x20;
            if ((contactlessTermCapabilities[1] & 0x08) != 0)
                termRiskMgmtData[0] |= 0x08;
            if (aid.EnableMobileDeviceCvm)
                termRiskMgmtData[0] |= 0x04;

            // Byte 1 takes the contact capability bits 0x40 through 0x08 at the same positions.
            // Bit 0x80 is moved down to 0x02.
            if ((contactTermCapabilities[1] & 0x40) != 0)
                termRiskMgmtData[1] |= 0x40;
            if ((contactTermCapabilities[1] & 0x20) != 0)
                termRiskMgmtData[1] |= 0x20;
            if ((contactTermCapabilities[1] & 0x10) != 0)
                termRiskMgmtData[1] |= 0x10;
            if ((contactTermCapabilities[1] & 0x08) != 0)
                termRiskMgmtData[1] |= 0x08;
            if ((contactTermCapabilities[1] & 0x80) != 0)
                termRiskMgmtData[1] |= 0x02;

            // This is an exact match on the whole AID string, not a prefix match. The same value
            // is treated as Maestro elsewhere in this class.
            if (aid.AID == "A0000000043060")
                termRiskMgmtData[2] |= 0x80;

            return B2Utilities.HexArrayToString(termRiskMgmtData, 0, 8);
        }

        // Set the TTQ according to Visa's ISO TTQ format.
        // This function expects that the terminal capabilities are checked before sending the transaction to the card.
        public static string SetVisaTTQ(string contactTerminalCapabilities, string contactlessTerminalCapabilities, int offlineFloorLimit, bool enableConsumerDeviceCvm)
        {
            // The contact capability string must decode to at least two bytes. Both
            // offlineFloorLimit and any other capability bits are ignored.
            byte[] contactTermCapabilities = B2Utilities.StringToHexArray(contactTerminalCapabilities);
            byte[] contactlessTermCapabilities = B2Utilities.StringToHexArray(contactlessTerminalCapabilities);
            
            byte[] ttq = new byte[4] { 0, 0, 0, 0 };
            // Online PIN and signature are always advertised, whatever the terminal capabilities
            // say.
            ttq[0] |= 0x20; // Contactless IC with online PIN supported
            ttq[0] |= 0x10; // Contactless IC with signature supported
            if ((contactlessTermCapabilities[1] & 0x40) != 0) // terminal supports the transaction type contactless mag-stripe
                ttq[0] |= 0x04; // Magnetic stripe mode supported
            if ((contactlessTermCapabilities[1] & 0x20) != 0) // terminal supports the transaction type contactless EMV mode
                ttq[0] |= 0x02; // EMV mode supported
            // Mask 0x90 sets the bit when either source bit is present.
            if ((contactTermCapabilities[1] & 0x90) != 0) // Online PIN or Signature
                ttq[1] |= 0x20;
            if(enableConsumerDeviceCvm)
                ttq[2] |= 0x40; // Consumer device CVM supported
            return B2Utilities.HexArrayToString(ttq, 0, 4);
        }

        // Set the TTQ according to UnionPay definition.
        public static string SetUnionPayTTQ(string contactlessTerminalCapabilities)
        {
            // Only the contactless capabilities are read, so there is never any CVM data in bytes
            // 1 to 3.
            byte[] contactlessTermCapabilities = B2Utilities.StringToHexArray(contactlessTerminalCapabilities);
            
            byte[] ttq = new byte[4] { 0, 0, 0, 0 };
            ttq[0] |= 0x20; // Contactless IC with online PIN supported
            ttq[0] |= 0x10; // Contactless IC with signature supported
            if ((contactlessTermCapabilities[1] & 0x40) != 0) // terminal supports the transaction type contactless mag-stripe
                ttq[0] |= 0x04; // Magnetic stripe mode supported
            if ((contactlessTermCapabilities[1] & 0x20) != 0) // terminal supports the transaction type contactless EMV mode
                ttq[0] |= 0x02; // EMV mode supported
            return B2Utilities.HexArrayToString(ttq, 0, 4);
        }

        // Set the TTQ according to Discover DPAS specification.
        public static string SetDiscoverDpasTTQ(string contactTerminalCapabilities, string contactlessTerminalCapabilities, int offlineFloorLimit, bool enableConsumerDeviceCvm)
        {
            // Byte 2 of the contactless capabilities is read, so that string must decode to at
            // least three bytes.
            byte[] contactTermCapabilities = B2Utilities.StringToHexArray(contactTerminalCapabilities);
            byte[] contactlessTermCapabilities = B2Utilities.StringToHexArray(contactlessTerminalCapabilities);

            byte[] ttq = new byte[4] { 0, 0, 0, 0 };
            ttq[0] |= 0x80; // Online cryptogram required for MSD mode
            ttq[0] |= 0x20; // Contactless IC with online PIN supported
            ttq[0] |= 0x10; // Contactless IC with signature supported
            if ((contactlessTermCapabilities[1] & 0x40) != 0) // terminal supports the transaction type contactless mag-stripe
                ttq[0] |= 0x04; // contactless magnetic stripe mode supported
            if ((contactlessTermCapabilities[1] & 0x20) != 0) // terminal supports the transaction type contactless EMV mode
                ttq[0] |= 0x02; // contactless EMV mode supported
            // This bit is set when any of the contactless byte 2 bits 0x80, 0x40 or 0x08 is set.
            if ((contactlessTermCapabilities[2] & 0xc8) != 0)
                ttq[0] |= 0x01; // No MSD cryptogram support
            if ((contactTermCapabilities[1] & 0x90) != 0) // Online PIN or Signature
                ttq[1] |= 0x20;
            if(enableConsumerDeviceCvm)
                ttq[2] |= 0x40; // Consumer device CVM supported
            // The hex conversion is called without explicit bounds, unlike in SetVisaTTQ.
            return B2Utilities.HexArrayToString(ttq);
        }

        // Set the Enhanced Contactless Reader Capabilities according to the ExpressPay definition.
        // This function expects that the terminal capabilities are checked before sending the transaction to the card.
        public static string SetExpressPayEnhancedContactlessReaderCapabilities(string contactlessTerminalCapabilities, bool enableMobileDeviceCvm)
        {
            byte[] contactlessTermCapabilities = B2Utilities.StringToHexArray(contactlessTerminalCapabilities);

            // Byte 0 always starts as 0xD8, so those bits are advertised whatever the inputs are.
            byte[] ecrc = new byte[4] { 0xd8, 0x00, 0x00, 0x00 };
            // The mobile device CVM setting sets both 0x80 and 0x10 in byte 1.
            if(enableMobileDeviceCvm)
                ecrc[1] |= 0x80;
            if ((contactlessTermCapabilities[1] & 0x40) != 0)
                ecrc[1] |= 0x40; // Reader Supports Contactless Magnetic Stripe
            if ((contactlessTermCapabilities[1] & 0x20) != 0)
                ecrc[1] |= 0x20; // Reader Supports Contactless Chip
            if (enableMobileDeviceCvm)
                ecrc[1] |= 0x10; // Mobile Device CVM
            return B2Utilities.HexArrayToString(ecrc);
        }

        /// <summary>
        /// Returns the top two bits of the first byte, so the result is always one of 0x00, 0x40,
        /// 0x80 or 0xC0. Empty input throws PTxCoreException rather than returning a default.
        /// </summary>
        public static byte GetCryptogramType(string t9F27)
        {
            if (t9F27 == null || t9F27.Length == 0)
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.MISSING_OR_INVALID_DATA_ELEMENT) + ": " + TagsObject.Element.t9F27_CRYPTO_INFO_DATA);
            byte[] cryptoInfoData = B2Utilities.StringToHexArray(t9F27);
            return (byte)(cryptoInfoData[0] & 0xC0);
        }

        /// <summary>
        /// Only contactless chip transactions can require online PIN. An existing PIN block
        /// suppresses a second prompt.
        /// </summary>
        public static bool IsContactlessOnlinePinRequired(TagsObject tagsObj)
        {
            if ((CardEntryMethod)tagsObj.GetIntValue(TagsObject.Element.CARD_ENTRY_METHOD) != CardEntryMethod.EmvContactless)
                return false;
            // Online PIN should only be prompted for if there is no data as a result of a previous PIN Prompt.
            if (tagsObj.GetStringValue(TagsObject.Element.PIN_BLOCK).Length > 0)
                return false;
            string aid = tagsObj.GetStringValue(TagsObject.Element.t4F_AID);
            // Characters 0 to 9 are read, so an AID shorter than 10 characters makes Substring
            // throw.
            if (aid.Substring(0, 10) == "A000000003" || aid.Substring(0, 10) == "A000000098")
            {
                // Byte 0 of 9F66 is read without a length check, so an empty 9F66 makes the
                // indexing throw.
                byte[] t9F66 = B2Utilities.StringToHexArray(tagsObj.GetStringValue(TagsObject.Element.t9F66_PROPRIETARY_BRAND_DATA));
                byte[] t9F6C = B2Utilities.StringToHexArray(tagsObj.GetStringValue(TagsObject.Element.t9F6C_PROPRIETARY_BRAND_DATA));
                // If t9F6C isn't present, then use t9F66 b3
                if (t9F6C.Length >= 2)
                {
                    // When 9F6C is present, both the card's bit and the terminal's bit must be
                    // set.
                    if ((t9F6C[0] & 0x80) > 0 && (t9F66[0] & 0x04) > 0)
                        return true;
                }
                else
                {
                    // Online PIN is to be prompted for if online PIN supported is TRUE.
                    if ((t9F66[0] & 0x04) > 0)
                        return true;
                }
            }
            else if (aid.Substring(0, 10) == "A000000152")
            {
                // Discover needs at least two bytes of 9F71. Anything shorter means no PIN is
                // required.
                byte[] t9F71 = B2Utilities.StringToHexArray(tagsObj.GetStringValue(TagsObject.Element.t9F71_PROPRIETARY_BRAND_DATA));
                if (t9F71.Length >= 2)
                {
                    if ((t9F71[0] & 0x80) > 0)
                        return true;
                }
            }
            else if (aid.Substring(0, 10) == "A000000333")
            {
                byte[] t9F6C = B2Utilities.StringToHexArray(tagsObj.GetStringValue(TagsObject.Element.t9F6C_PROPRIETARY_BRAND_DATA));
                if (t9F6C.Length >= 2)
                {
                    if ((t9F6C[0] & 0x80) > 0)
                        return true;
                }
            }
            else // All other brands
            {
                // The CVM results need at least three bytes. Only the method bits are kept, which
                // drops the top two condition bits.
                byte[] t9F34 = B2Utilities.StringToHexArray(tagsObj.GetStringValue(TagsObject.Element.t9F34_CVM));
                // CVM code 0x02 is online enciphered PIN.
                if (t9F34.Length >= 3)
                {
                    byte cvm = (byte)(t9F34[0] & 0x3F);
                    // This repeats the PIN block test made near the top of the method.
                    if (cvm == 0x02 && tagsObj.GetStringValue(TagsObject.Element.PIN_BLOCK).Length == 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows the same per-brand order as IsContactlessOnlinePinRequired. Only contactless
        /// chip transactions can require a signature.
        /// </summary>
        public static bool IsContactlessSignatureRequired(TagsObject tagsObj)
        {
            if ((CardEntryMethod)tagsObj.GetIntValue(TagsObject.Element.CARD_ENTRY_METHOD) != CardEntryMethod.EmvContactless)
                return false;
            string aid = tagsObj.GetStringValue(TagsObject.Element.t4F_AID);
            if (aid.Substring(0, 10) == "A000000003" || aid.Substring(0, 10) == "A000000098")
            {
                // Byte 0 of 9F66 is read without a length check, so it must be present whenever
                // 9F6C is.
                byte[] t9F66 = B2Utilities.StringToHexArray(tagsObj.GetStringValue(TagsObject.Element.t9F66_PROPRIETARY_BRAND_DATA));
                byte[] t9F6C = B2Utilities.StringToHexArray(tagsObj.GetStringValue(TagsObject.Element.t9F6C_PROPRIETARY_BRAND_DATA));
                // If t9F6C isn't present, then use t9F66 b2
                if (t9F6C.Length >= 2)
                {
                    // Consumer device cvm is performed
                    if ((t9F6C[0] & 0x80) > 0 && (t9F66[0] & 0x04) > 0)
                        return false;
                    // Consumer device cvm is required
                    if ((t9F6C[1] & 0x80) > 0)
                        return false;
                    // Signature required
                    if ((t9F6C[0] & 0x40) > 0 && (t9F66[0] & 0x02) > 0)
                        return true;
                }
                else
                {
                    // Signature required
                    if ((t9F66[0] & 0x02) > 0)
                        return true;
                }

            }
            else if (aid.Substring(0, 10) == "A000000152")
            {
                // A 9F71 shorter than two bytes means no signature is required.
                byte[] t9F71 = B2Utilities.StringToHexArray(tagsObj.GetStringValue(TagsObject.Element.t9F71_PROPRIETARY_BRAND_DATA));
                if (t9F71.Length >= 2)
                {
                    // Signature required
                    if ((t9F71[0] & 0x40) > 0)
                        return true;
                }
            }
            else if (aid.Substring(0, 10) == "A000000333")
            {
                byte[] t9F6C = B2Utilities.StringToHexArray(tagsObj.GetStringValue(TagsObject.Element.t9F6C_PROPRIETARY_BRAND_DATA));
                if (t9F6C.Length >= 2)
                {
                    // Signature required
                    if ((t9F6C[0] & 0x40) > 0)
                        return true;
                }
            }
            else // All other brands
            {
                // A signature is reported for the method codes 0x03, 0x05 and 0x1E once the
                // condition bits have been masked off.
                byte[] t9F34 = B2Utilities.StringToHexArray(tagsObj.GetStringValue(TagsObject.Element.t9F34_CVM));
                /*
                    CVM Code Description B7-B6
                    03 CDCVM B6 = 1      Next CVM will be evaluated if required
                    05 CDCVM B6 = 0      Transaction terminated, CVM failed
                    1E                   No CVM   will be applied, transaction approved
                    3F                   Fail CVM processing

                    Method
                    '10' Online enciphered PIN –
                    '11' Signature
                 
                    CVM Condition Description
                    Code
                    00 Always
                    01 If unattended cash
                    02 If not unattended cash and not manual cash and not purchase with cashback
                    03 If terminal supports the CVM
                    04 If manual cash
                    05 If purchase with cashback
                    06 If transaction in application currency is under X value (CVM Code 3F84 is X)
                    07 If transaction in application currency is over X value
                    08 If transaction in application currency is under Y value (CVM Code 5E8A is Y)
                    09 If transaction in application currency is over Y value
                */
                if (t9F34.Length >= 3)
                {
                    // Masking with 0x3F clears the top two bits. For example, 0x5E becomes 0x1E
                    // and 0x1F stays 0x1F.
                    byte cvm = (byte)(t9F34[0] & 0x3F);
                    switch (cvm)
                    {
                        case 0x03:
                        case 0x05:
                        case 0x1E:
                            return true;
                    }
                }
            }
            return false;
        }
    }
}
