/*
 * Checks the static transaction rules imported from PTxCore. These cover cashback and tip amounts,
 * card number and expiry checks, technical fallback, store-and-forward, signature limits, brand
 * and class lookup, contactless capability strings, cryptogram type and contactless CVM decisions.
 * Config builds a default configuration plus two BIN ranges, and Tags builds the tag set each rule
 * reads, so each case sets only the few tags its rule looks at. The receipt and message tests
 * reuse Config.
 */
using System;
using System.Globalization;
using TELNOVO.PaymentTransactionEngine;
using Xunit;
using static TELNOVO.PaymentTransactionEngine.PTxCore;

namespace PTxCore.Tests
{
    public class PTxCoreRulesTests
    {
        /// <summary>
        /// Two ranges sit on top of the defaults: 400000 to 499999 as credit with a signature limit
        /// of 2500, and 600000 to 699999 as debit. A PAN outside both, such as one starting with 3,
        /// matches no range.
        /// </summary>
        internal static PTxCoreConfig Config()
        {
            var config = new PTxCoreConfig();
            config.SetDefaultValues();
            config.BinTable.Add(new PTxCoreConfigBinRange { Name = "Visa", CardBrand = CardBrand.Visa, CardType = TxnClass.Credit, Low = "400000", High = "499999", OverrideSignatureCvmLimit = 2500 });
            config.BinTable.Add(new PTxCoreConfigBinRange { Name = "Debit", CardBrand = CardBrand.Interac, CardType = TxnClass.Debit, Low = "600000", High = "699999" });
            return config;
        }

        /// <summary>
        /// Entry method and type are always set. The class tag is set only when given, so rules
        /// that derive the class find it unset. PAN and AID may be null.
        /// </summary>
        internal static TagsObject Tags(CardEntryMethod entry, TxnType type = TxnType.Purchase, string pan = null, string aid = null, TxnClass txnClass = TxnClass.NotSet)
        {
            var tags = new TagsObject();
            tags.SetIntValue(TagsObject.Element.CARD_ENTRY_METHOD, (int)entry);
            tags.SetIntValue(TagsObject.Element.TXN_TYPE, (int)type);
            if (txnClass != TxnClass.NotSet) tags.SetIntValue(TagsObject.Element.TXN_CLASS, (int)txnClass);
            tags.SetStringValue(TagsObject.Element.t5A_APP_PAN, pan);
            tags.SetStringValue(TagsObject.Element.t4F_AID, aid);
            return tags;
        }

        [Fact]
        public void AssemblyDetailsComeFromTheProject()
        {
            Assert.Equal("PTxCore", PTxCoreProperties.Name);
            Assert.False(string.IsNullOrEmpty(PTxCoreProperties.LongName));
            // The version must be digits, a two-digit middle part and digits, followed by the name
            // in brackets.
            Assert.Matches(@"^\d+\.\d\d\.\d+ \(PTxCore\)$", PTxCoreProperties.Version);
        }

        [Fact]
        public void CashbackAndTipAreAddedToTheAuthorizationAmount()
        {
            var config = Config();
            config.Terminal.EnableDebitCashback = true;
            config.Terminal.EnableTipPrompt = true;
            var tags = Tags(CardEntryMethod.Msr, txnClass: TxnClass.Debit);
            tags.SetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT, 1000);

            Assert.True(IsCashbackAllowed(tags, config));
            Assert.True(IsTipPromptAllowed(tags, config));
            SetCashbackAmount(500, tags);
            SetTipAmount(200, tags);
            // The zero tip leaves the earlier tip in place, so the total is 1000 + 500 cashback +
            // 200 tip = 1700.
            SetTipAmount(0, tags);
            Assert.Equal(1700, tags.GetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT));
            Assert.Equal(500, tags.GetIntValue(TagsObject.Element.CASHBACK_AMOUNT));

            config.Terminal.EnableDebitCashback = false;
            // With the terminal switch off, the same tags are refused cashback.
            Assert.False(IsCashbackAllowed(tags, config));
        }

        [Theory]
        [InlineData(840, "FF80", CardBrand.Visa, true)]      // domestic card, domestic cashback bit
        [InlineData(840, "FF40", CardBrand.Visa, false)]     // domestic card, international bit only
        [InlineData(124, "FF40", CardBrand.Visa, true)]      // international card, international bit
        [InlineData(124, "FF80", CardBrand.Visa, false)]
        [InlineData(840, "FF", CardBrand.Visa, false)]       // usage control too short
        [InlineData(-1, "FF80", CardBrand.Visa, false)]      // no issuer country code
        [InlineData(-1, "", CardBrand.Interac, true)]        // Interac debit always allows cashback
        public void ChipCashbackFollowsTheUsageControlBits(int issuerCountry, string t9F07, CardBrand brand, bool expected)
        {
            var config = Config();
            config.Terminal.EnableDebitCashback = true;
            // Merchant country 840 decides domestic against international: an issuer of 840 is
            // domestic and 124 is international.
            config.Merchant.CountryCode = CountryCode.Usa840;
            var tags = Tags(CardEntryMethod.EmvInserted, txnClass: TxnClass.Debit);
            tags.SetIntValue(TagsObject.Element.CARD_BRAND, (int)brand);
            // A negative issuerCountry leaves the issuer country tag unset.
            if (issuerCountry >= 0) tags.SetIntValue(TagsObject.Element.t5F28_ISSUER_COUNTRY_CODE, issuerCountry);
            tags.SetStringValue(TagsObject.Element.t9F07_APPLICATION_USAGE_CONTROL, t9F07);

            Assert.Equal(expected, IsCashbackAllowed(tags, config));
        }

        [Theory]
        [InlineData(CardEntryMethod.Msr, TxnClass.Credit, TxnType.Purchase, false)]     // credit swipe never gets cashback
        [InlineData(CardEntryMethod.Msr, TxnClass.Debit, TxnType.Return, false)]
        [InlineData(CardEntryMethod.EmvContactless, TxnClass.Debit, TxnType.Purchase, false)]
        [InlineData(CardEntryMethod.EmvInserted, TxnClass.Debit, TxnType.Return, false)]
        public void CashbackIsRefusedOutsideItsRules(CardEntryMethod entry, TxnClass txnClass, TxnType type, bool expected)
        {
            var config = Config();
            config.Terminal.EnableDebitCashback = true;
            config.Terminal.EnableCreditCashback = true;
            var tags = Tags(entry, type, txnClass: txnClass);
            // The brand is the one the usage-control theory lets through without usage bits, so
            // only entry method, class and type decide these cases.
            tags.SetIntValue(TagsObject.Element.CARD_BRAND, (int)CardBrand.Interac);

            Assert.Equal(expected, IsCashbackAllowed(tags, config));
        }

        [Fact]
        public void EbtCashbackNeedsTheCashBenefitAccount()
        {
            var config = Config();
            // Neither cashback switch is turned on here; only the EBT account type changes the
            // answer.
            var tags = Tags(CardEntryMethod.Msr, txnClass: TxnClass.EBT);
            tags.SetIntValue(TagsObject.Element.EBT_ACCOUNT_TYPE, (int)EbtAccountType.FoodStamp);
            Assert.False(IsCashbackAllowed(tags, config));
            tags.SetIntValue(TagsObject.Element.EBT_ACCOUNT_TYPE, (int)EbtAccountType.CashBenefit);
            Assert.True(IsCashbackAllowed(tags, config));
        }

        [Theory]
        [InlineData("79927398713", true)]
        [InlineData("4111111111111111", true)]
        [InlineData("4111111111111112", false)]
        [InlineData("5", false)]
        public void Mod10CheckIsTheLuhnCheck(string pan, bool expected)
        {
            // The expected results follow the Luhn sum. For 4111111111111111 the doubled 4 gives
            // 8, the seven other doubled 1s give 14 and the eight undoubled 1s give 8, for 30,
            // which ends in 0. A lone "5" sums to 5 and fails.
            Assert.Equal(expected, Mod10Check(pan));
        }

        [Fact]
        public void ExpiryDateWindowRunsFromThisMonthToTwentyYearsAhead()
        {
            DateTime now = DateTime.Now;
            Func<DateTime, string> yymm = d => d.ToString("yyMM", CultureInfo.InvariantCulture);
            // The last accepted month is the one before this month twenty years on; that month
            // itself is refused.
            DateTime lastOfWindow = new DateTime(now.Year + 20, now.Month, 1).AddMonths(-1);

            Assert.True(ExpiryDateCheck(yymm(now)));
            Assert.True(ExpiryDateCheck(yymm(now.AddYears(19))));
            Assert.True(ExpiryDateCheck(yymm(lastOfWindow)));
            Assert.False(ExpiryDateCheck(yymm(now.AddMonths(-1))));
            Assert.False(ExpiryDateCheck(yymm(new DateTime(now.Year + 20, now.Month, 1))));
            // A three-character value is not a YYMM date and is refused.
            Assert.False(ExpiryDateCheck("291"));
        }

        [Fact]
        public void TechnicalFallbackFollowsTheTerminalAndTheAid()
        {
            var config = Config();
            // With no AID, the terminal-wide switch alone decides.
            Assert.True(IsTechnicalFallbackAllowed(Tags(CardEntryMethod.Msr), config));
            Assert.True(IsTechnicalFallbackAllowed(Tags(CardEntryMethod.Msr, aid: "A0000000041010"), config));
            // The test relies on the first default AID entry covering A0000000031010, so turning
            // its fallback off refuses that AID while the terminal switch stays on.
            config.EMV.SupportedAIDs[0].EnableFallback = false;
            Assert.False(IsTechnicalFallbackAllowed(Tags(CardEntryMethod.Msr, aid: "A0000000031010"), config));
            config.EMV.EnableTechnicalFallback = false;
            Assert.False(IsTechnicalFallbackAllowed(Tags(CardEntryMethod.Msr), config));
        }

        [Theory]
        [InlineData(TxnType.Return, TxnClass.Credit, true)]
        [InlineData(TxnType.TelephoneAuthorizedPurchase, TxnClass.Credit, true)]
        [InlineData(TxnType.Purchase, TxnClass.Credit, false)]
        [InlineData(TxnType.Completion, TxnClass.Debit, true)]
        [InlineData(TxnType.Return, TxnClass.Debit, false)]
        [InlineData(TxnType.Completion, TxnClass.GiftCard, false)]
        public void SafTransactions(TxnType type, TxnClass txnClass, bool expected)
        {
            Assert.Equal(expected, IsSafTransaction(type, txnClass));
        }

        [Theory]
        [InlineData(CardEntryMethod.Msr, "4111111111111111", 2500, true)]    // BIN limit 2500
        [InlineData(CardEntryMethod.Msr, "4111111111111111", 2501, false)]
        [InlineData(CardEntryMethod.Manual, "3111111111111111", 1, false)]    // no BIN range
        [InlineData(CardEntryMethod.EmvInserted, "4111111111111111", 0, true)] // AID limit 0
        [InlineData(CardEntryMethod.EmvInserted, "4111111111111111", 1, false)]
        [InlineData(CardEntryMethod.EmvContactless, "4111111111111111", 0, false)]
        public void SignatureOverrideUsesTheBinOrAidLimit(CardEntryMethod entry, string pan, int amount, bool expected)
        {
            // Every case carries the same AID. Swiped cards compare the amount with the BIN
            // range's 2500, inserted chip uses the AID limit of 0, and contactless is refused even
            // at 0.
            var tags = Tags(entry, pan: pan, aid: "A0000000031010");
            tags.SetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT, amount);
            Assert.Equal(expected, IsSignatureOverrideAllowed(Config(), tags));
        }

        [Theory]
        [InlineData(TxnType.Purchase, "A0000000041010", true)]
        [InlineData(TxnType.Return, "A0000000041010", false)]
        [InlineData(TxnType.Return, "A0000000043060", true)]   // Maestro returns
        [InlineData(TxnType.VoidPurchase, "A0000000043060", false)]
        [InlineData(TxnType.Return, "A0000002771010", true)]   // Interac
        [InlineData(TxnType.Return, "A0000000033010", true)]   // Visa debit product
        [InlineData(TxnType.VoidPurchase, "A0000000980840", true)]
        [InlineData(TxnType.Completion, "A000000333010101", true)] // UnionPay
        [InlineData(TxnType.Return, "A000000333010101", false)]
        [InlineData(TxnType.VoidPreAuth, "A000000333010101", false)]
        public void FullEmvDataSet(TxnType type, string aid, bool expected)
        {
            Assert.Equal(expected, IsFullEmvDataTransaction(type, aid));
        }

        [Theory]
        [InlineData(CardEntryMethod.EmvInserted, null, "A0000000031010", CardBrand.Visa, TxnClass.Credit)]
        [InlineData(CardEntryMethod.EmvInserted, null, "A0000000041010", CardBrand.Unknown, TxnClass.NotSet)] // not configured
        [InlineData(CardEntryMethod.Msr, "4111111111111111", null, CardBrand.Visa, TxnClass.Credit)]
        [InlineData(CardEntryMethod.Msr, "6011111111111117", null, CardBrand.Interac, TxnClass.Debit)]
        [InlineData(CardEntryMethod.Manual, "6011111111111117", null, CardBrand.Interac, TxnClass.NotSet)] // keyed debit refused
        [InlineData(CardEntryMethod.Manual, "3011111111111111", null, CardBrand.Unknown, TxnClass.NotSet)]
        public void CardBrandAndTransactionClass(CardEntryMethod entry, string pan, string aid, CardBrand brand, TxnClass txnClass)
        {
            var config = Config();
            var tags = Tags(entry, pan: pan, aid: aid);

            // SetCardBrand returns the brand; SetTxnClass returns whether it stored a class, and
            // the tag is read back to see which class. 6011111111111117 falls in the 600000 to
            // 699999 debit range, but keyed entry gets its brand without a class.
            Assert.Equal(brand, SetCardBrand(config, tags));
            Assert.Equal(txnClass != TxnClass.NotSet, SetTxnClass(config, tags));
            Assert.Equal((int)txnClass, tags.GetIntValue(TagsObject.Element.TXN_CLASS));
        }

        [Fact]
        public void EbtClassDecidesTheBrandAndIsKept()
        {
            var tags = Tags(CardEntryMethod.Manual, pan: "4111111111111111", txnClass: TxnClass.EBT);
            // The preset EBT class decides the brand, ahead of the credit range the 4111 PAN would
            // otherwise match.
            Assert.Equal(CardBrand.EBT, SetCardBrand(Config(), tags));
            Assert.True(SetTxnClass(Config(), tags));
            Assert.Equal((int)TxnClass.EBT, tags.GetIntValue(TagsObject.Element.TXN_CLASS));
        }

        [Fact]
        public void ContactlessCapabilityBuilders()
        {
            var aid = new PTxCoreConfigContactlessAid { AID = "A0000000043060", EnableMobileDeviceCvm = true };
            // Each builder combines hex capability strings and flags into a fixed-width hex
            // result, and the expected values are pinned exactly, so any bit change in a builder
            // shows up here.
            Assert.Equal("32204000", SetVisaTTQ("E0B8C8", "E028C8", 0, true));
            Assert.Equal("30000000", SetVisaTTQ("E008C8", "E008C8", 0, false));
            Assert.Equal("32000000", SetUnionPayTTQ("E028C8"));
            Assert.Equal("B3204000", SetDiscoverDpasTTQ("E0B8C8", "E028C8", 0, true));
            Assert.Equal("D8B00000", SetExpressPayEnhancedContactlessReaderCapabilities("E028C8", true));
            Assert.Equal("D8200000", SetExpressPayEnhancedContactlessReaderCapabilities("E028C8", false));
            Assert.Equal("2C3A800000000000", SetMasterCardTermRiskMgmtData("E0B8C8", "E028C8", aid));
        }

        [Theory]
        [InlineData("80", 0x80)]
        [InlineData("5A", 0x40)]
        [InlineData("C1", 0xC0)]
        [InlineData("01", 0x00)]
        public void CryptogramTypeIsTheTopTwoBits(string t9F27, int expected)
        {
            // Only the top two bits of the first byte count: 0x5A & 0xC0 = 0x40, 0xC1 gives 0xC0,
            // and 0x01 gives 0.
            Assert.Equal((byte)expected, GetCryptogramType(t9F27));
        }

        [Fact]
        public void MissingCryptogramInfoIsRefusedWithTheOperatorMessage()
        {
            // An empty value throws, and the message starts with the operator text for a missing
            // or invalid data element.
            var e = Assert.Throws<PTxCoreException>(() => GetCryptogramType(""));
            Assert.StartsWith(Message.GetOperatorText(Message.OperatorMessageID.MISSING_OR_INVALID_DATA_ELEMENT), e.Message);
        }

        [Theory]
        // Visa: with 9F6C both the card and the terminal bits are needed; without it 9F66 decides.
        [InlineData("A0000000031010", "24", "8000", "", "", "", true, false)]
        [InlineData("A0000000031010", "20", "8000", "", "", "", false, false)]
        [InlineData("A0000000031010", "06", "", "", "", "", true, true)]
        [InlineData("A0000000031010", "02", "4000", "", "", "", false, true)]
        [InlineData("A0000000031010", "06", "C000", "", "", "", true, false)] // consumer device CVM done
        // Discover reads 9F71, UnionPay 9F6C, other brands the CVM results.
        [InlineData("A0000001523010", "", "", "C000", "", "", true, true)]
        [InlineData("A0000001523010", "", "", "C0", "", "", false, false)]
        [InlineData("A0000003330101", "", "4000", "", "", "", false, true)]
        [InlineData("A0000003330101", "", "8000", "", "", "", true, false)]
        [InlineData("A0000000041010", "", "", "", "420300", "", true, false)]
        [InlineData("A0000000041010", "", "", "", "420300", "1234", false, false)] // PIN already entered
        [InlineData("A0000000041010", "", "", "", "5E0300", "", false, true)]
        public void ContactlessCvm(string aid, string t9F66, string t9F6C, string t9F71, string t9F34, string pinBlock, bool pin, bool signature)
        {
            var tags = Tags(CardEntryMethod.EmvContactless, aid: aid);
            tags.SetStringValue(TagsObject.Element.t9F66_PROPRIETARY_BRAND_DATA, t9F66);
            tags.SetStringValue(TagsObject.Element.t9F6C_PROPRIETARY_BRAND_DATA, t9F6C);
            tags.SetStringValue(TagsObject.Element.t9F71_PROPRIETARY_BRAND_DATA, t9F71);
            tags.SetStringValue(TagsObject.Element.t9F34_CVM, t9F34);
            // A non-empty PIN block removes the online PIN requirement, as the "1234" case shows.
            tags.SetStringValue(TagsObject.Element.PIN_BLOCK, pinBlock);

            Assert.Equal(pin, IsContactlessOnlinePinRequired(tags));
            Assert.Equal(signature, IsContactlessSignatureRequired(tags));
        }

        [Fact]
        public void ContactlessCvmRulesApplyOnlyToContactlessChip()
        {
            var tags = Tags(CardEntryMethod.EmvInserted, aid: "A0000000031010");
            // The 9F66 value that asks for both PIN and signature under contactless gives neither
            // for an inserted card.
            tags.SetStringValue(TagsObject.Element.t9F66_PROPRIETARY_BRAND_DATA, "06");
            Assert.False(IsContactlessOnlinePinRequired(tags));
            Assert.False(IsContactlessSignatureRequired(tags));
        }
    }
}
