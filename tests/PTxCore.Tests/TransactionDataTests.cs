/*
 * Covers the transaction data layer, where TagsObject stores values as strings and returns typed
 * values. It keeps the first cryptogram when a later one replaces it, clears per-transaction tags
 * on reset, and raises UpdatedTagsEvent on each change. The same tags feed TxnRecord, whose scrub
 * methods return reduced copies of the tag map. Other tests cover the PciDss masking helpers, the
 * hex, BCD, trace and XML helpers in B2Utilities, and the host StringList and WrappedInt types.
 * The rest check enum descriptions, the location text in PTxCoreException, and the comms agent
 * service contract.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Description;
using TELNOVO.PaymentTransactionEngine;
using TELNOVO.PaymentTransactionEngine.HostDrivers;
using TELNOVO.PaymentTransactionEngine.PINPadDrivers;
using Xunit;
using static TELNOVO.PaymentTransactionEngine.PTxCore;
using Element = TELNOVO.PaymentTransactionEngine.TagsObject.Element;

namespace PTxCore.Tests
{
    public class TransactionDataTests
    {
        /// <summary>
        /// A public type with a parameterless constructor and settable properties, so the XML
        /// helpers can round-trip it.
        /// </summary>
        public class SerializedSample
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        [Fact]
        public void TagsHoldTypedValues()
        {
            var tags = new TagsObject();
            tags.SetStringValue(Element.t5F20_CARDHOLDER_NAME, "DOE/JOHN");
            tags.SetIntValue(Element.AUTHORIZATION_AMOUNT, 1250);
            tags.SetBoolValue(Element.SIGNATURE_REQUIRED, true);
            // Setting an empty string does not clear or overwrite an existing value, so the name
            // set above is still returned.
            tags.SetStringValue(Element.t5F20_CARDHOLDER_NAME, "");

            Assert.Equal("DOE/JOHN", tags.GetStringValue(Element.t5F20_CARDHOLDER_NAME));
            Assert.Equal(1250, tags.GetIntValue(Element.AUTHORIZATION_AMOUNT));
            Assert.True(tags.GetBoolValue(Element.SIGNATURE_REQUIRED));
            // Unset tags read as NotSet for ints, an empty string for strings and false for bools.
            // RemoveTag returns a tag to that unset state.
            Assert.Equal(TagsObject.NotSet, tags.GetIntValue(Element.TIP_AMOUNT));
            Assert.Equal("", tags.GetStringValue(Element.TIP_AMOUNT));
            Assert.False(tags.GetBoolValue(Element.COMMERCIAL_CARD));
            tags.RemoveTag(Element.AUTHORIZATION_AMOUNT);
            Assert.Equal(TagsObject.NotSet, tags.GetIntValue(Element.AUTHORIZATION_AMOUNT));
        }

        [Fact]
        public void ChangedCryptogramKeepsTheFirstOne()
        {
            var tags = new TagsObject();
            // The first cryptogram written does not fill the 1ST copy, so it is still empty on the
            // next line.
            tags.SetStringValue(Element.t9F26_CRYPTOGRAM, "AAAA");
            Assert.Equal("", tags.GetStringValue(Element.t9F26_1ST_CRYPTOGRAM));
            // Changing the cryptogram copies the previous value into t9F26_1ST_CRYPTOGRAM. Writing
            // the same value again does not move BBBB into the 1ST copy, and the crypto info data
            // behaves the same way: 80 is kept when 40 replaces it.
            tags.SetStringValue(Element.t9F26_CRYPTOGRAM, "BBBB");
            tags.SetStringValue(Element.t9F26_CRYPTOGRAM, "BBBB");
            tags.SetStringValue(Element.t9F27_CRYPTO_INFO_DATA, "80");
            tags.SetStringValue(Element.t9F27_CRYPTO_INFO_DATA, "40");

            Assert.Equal("BBBB", tags.GetStringValue(Element.t9F26_CRYPTOGRAM));
            Assert.Equal("AAAA", tags.GetStringValue(Element.t9F26_1ST_CRYPTOGRAM));
            Assert.Equal("80", tags.GetStringValue(Element.t9F27_1ST_CRYPTO_INFO_DATA));
        }

        [Fact]
        public void ResetKeepsOnlyTheTransactionSetupTags()
        {
            var tags = new TagsObject();
            tags.SetStringValue(Element.INVOICE_NUMBER, "INV1");
            tags.SetIntValue(Element.AUTHORIZATION_AMOUNT, 1250);
            tags.SetStringValue(Element.t5A_APP_PAN, "4111111111111111");
            tags.SetIntValue(Element.TXN_STATUS, 5);

            // After the reset, setup tags such as invoice and amount survive and card data is
            // cleared. Some tags come back with defaults rather than empty: TXN_STATUS is 0,
            // HOST_RESULT is NotSet, and SIGNATURE_REQUIRED reads as the string "0", which shows
            // that bools are stored as "0" or "1".
            tags.ResetTransactionTags();

            Assert.Equal("INV1", tags.GetStringValue(Element.INVOICE_NUMBER));
            Assert.Equal(1250, tags.GetIntValue(Element.AUTHORIZATION_AMOUNT));
            Assert.Equal("", tags.GetStringValue(Element.t5A_APP_PAN));
            Assert.Equal(0, tags.GetIntValue(Element.TXN_STATUS));
            Assert.Equal(TagsObject.NotSet, tags.GetIntValue(Element.HOST_RESULT));
            Assert.Equal("0", tags.GetStringValue(Element.SIGNATURE_REQUIRED));
        }

        [Fact]
        public void CloneAndMapsCopyTheTags()
        {
            var tags = new TagsObject();
            tags.SetStringValue(Element.t5A_APP_PAN, "4111111111111111");
            // Changing the clone must leave the original untouched. ToMap and FromMap then
            // round-trip every tag, which the count check confirms.
            var clone = (TagsObject)tags.Clone();
            clone.SetStringValue(Element.t5A_APP_PAN, "5500000000000004");

            Assert.Equal("4111111111111111", tags.GetStringValue(Element.t5A_APP_PAN));
            var copy = new TagsObject();
            copy.FromMap(clone.ToMap());
            Assert.Equal("5500000000000004", copy.GetStringValue(Element.t5A_APP_PAN));
            Assert.Equal(clone.ToMap().Count, copy.ToMap().Count);
        }

        [Fact]
        public void UpdatedTagsEventCarriesTheTagsAndWrapsAFailingHandler()
        {
            var tags = new TagsObject();
            List<TagsObject.TagItem> seen = null;
            // The event passes the current tag list, so the handler can find the value just set.
            tags.UpdatedTagsEvent += (s, e) => seen = e.TagList;
            tags.SetStringValue(Element.t89_APPROVAL_CODE, "123456");
            Assert.Contains(seen, t => t.TagID == Element.t89_APPROVAL_CODE && t.TagValue == "123456");

            tags.UpdatedTagsEvent += (s, e) => throw new InvalidOperationException("boom");
            // A throwing UpdatedTagsEvent handler makes the setter itself throw PTxCoreException.
            // Message holds the prefix and the inner message, and EnhancedMessage also names the
            // inner exception type.
            var ex = Assert.Throws<PTxCoreException>(() => tags.SetIntValue(Element.TIP_AMOUNT, 100));
            Assert.Equal("TagsObject callback delegate error!: boom", ex.Message);
            Assert.Contains("InvalidOperationException", ex.EnhancedMessage);
        }

        [Fact]
        public void TagDisplayStrings()
        {
            Assert.Equal("9F02", Element.t9F02_PRIMARY_AMOUNT.TagNumber());
            // t9F26_1ST_CRYPTOGRAM reports the same tag number as the live cryptogram, so both map
            // to one EMV tag number.
            Assert.Equal("9F26", Element.t9F26_1ST_CRYPTOGRAM.TagNumber());
            Assert.Equal("tag9F02 Primary Amount: ", Element.t9F02_PRIMARY_AMOUNT.TagLabel());
            Assert.Equal("Txn Type: ", Element.TXN_TYPE.TagLabel());
            Assert.Equal("Card/ICC", Element.t5A_APP_PAN.TagSource());
            Assert.Equal("Terminal", Element.TXN_TYPE.TagSource());
            Assert.Equal("PINPad", Element.PIN_BLOCK.TagSource());

            // The amount display uses the thread currency, so it is set before the amount is
            // formatted. For example, 1250 becomes $12.50.
            LanguageUtils.SetThreadCurrency(CurrencyCode.UsaDollar840);
            Assert.Equal("$12.50", new TagsObject.TagItem(Element.AUTHORIZATION_AMOUNT, "1250").ToString());
            // The six-digit date gets a slash after every two digits, the expiry is split into two
            // pairs, and the time gets colons.
            Assert.Equal("26/12/13", new TagsObject.TagItem(Element.t9A_TRANSACTION_DATE, "261213").ToString());
            Assert.Equal("29/12", new TagsObject.TagItem(Element.t5F24_EXPIRY_DATE, "2912").ToString());
            Assert.Equal("10:15:00", new TagsObject.TagItem(Element.t9F21_TRANSACTION_TIME, "101500").ToString());
            Assert.Equal("Return", new TagsObject.TagItem(Element.TXN_TYPE, "1").ToString());
            Assert.Equal("true", new TagsObject.TagItem(Element.SIGNATURE_REQUIRED, "1").ToString());

            List<string> tvr = new TagsObject.TagItem(Element.t95_TVR, "8000048000").ToExtendedString();
            // Each TVR byte gives eight bit lines, so 5 bytes give 40 lines. Index 21 is byte 3
            // bit 3, because byte 3 starts at index 16 with bit 8.
            Assert.Equal(40, tvr.Count);
            Assert.Equal("Byte1 Bit8: 1 - Offline data authentication was not performed", tvr[0]);
            Assert.Equal("      Bit3: 1 - Online PIN entered", tvr[21]);
            // A TVR shorter than five bytes produces no lines at all.
            Assert.Empty(new TagsObject.TagItem(Element.t95_TVR, "80").ToExtendedString());
            Assert.Equal("Bit8-7: '80' - ARQC (Go Online)", new TagsObject.TagItem(Element.t9F27_CRYPTO_INFO_DATA, "80").ToExtendedString()[0]);
            // Element [2] of the issuer script result breakdown shows bytes 2 to 5 as the script
            // identifier.
            Assert.Equal("Byte2-5 (Script Identifier): 11223344", new TagsObject.TagItem(Element.t9F5B_ISSUER_SCRIPT_RESULTS, "2011223344").ToExtendedString()[2]);
        }

        [Fact]
        public void BatchRecordIsBuiltFromConfigAndTagsAndScrubbed()
        {
            var config = PTxCoreRulesTests.Config();
            config.Host.TerminalID = "T1";
            TagsObject tags = ReceiptTests.ApprovedEmvPurchase();
            tags.SetStringValue(Element.PIN_BLOCK, "1234567890ABCDEF");
            tags.SetStringValue(Element.t57_TRACK2_DATA, "4111111111111111D2912");

            // The record takes the terminal ID from config and the card and result fields from
            // tags. It gets a fresh non-empty Guid, and the PAN is stored masked.
            var record = new TxnRecord(config, tags);

            Assert.NotEqual(Guid.Empty, record.ID);
            Assert.Equal("T1", record.TerminalID);
            Assert.Equal("411111******1111", record.MaskedPan);
            Assert.Equal(TxnClass.Credit, record.TxnClass);
            Assert.Equal(1250, record.AuthAmount);
            Assert.Equal("123456", record.ApprovalCode);
            Assert.Equal("261213", record.Date);

            // Each scrub returns a reduced copy. Authentication data scrubbing removes PIN block
            // and track 2 but keeps the PAN. Cardholder scrubbing does the reverse, and the full
            // scrub removes both while keeping fields such as the approval code. The original
            // TagsMap keeps everything.
            var noAuth = TxnRecord.ScrubSensitiveAuthenticationData(record.TagsMap);
            Assert.False(noAuth.ContainsKey(Element.PIN_BLOCK) || noAuth.ContainsKey(Element.t57_TRACK2_DATA));
            Assert.True(noAuth.ContainsKey(Element.t5A_APP_PAN));
            var noCardholder = TxnRecord.ScrubCardholderData(record.TagsMap);
            Assert.False(noCardholder.ContainsKey(Element.t5A_APP_PAN) || noCardholder.ContainsKey(Element.t5F24_EXPIRY_DATE));
            Assert.True(noCardholder.ContainsKey(Element.PIN_BLOCK));
            var scrubbed = TxnRecord.ScrubAllSensitiveData(record.TagsMap);
            Assert.False(scrubbed.ContainsKey(Element.t5A_APP_PAN) || scrubbed.ContainsKey(Element.PIN_BLOCK));
            Assert.Equal("123456", scrubbed[Element.t89_APPROVAL_CODE]);
            Assert.True(record.TagsMap.ContainsKey(Element.PIN_BLOCK));
            // An empty map and a null map both scrub to null, not to an empty dictionary.
            Assert.Null(TxnRecord.ScrubAllSensitiveData(new Dictionary<Element, string>()));
            Assert.Null(TxnRecord.ScrubCardholderData(null));
        }

        [Fact]
        public void CardDataIsMasked()
        {
            Assert.Equal("411111******1111", PciDss.MaskPan("4111111111111111"));
            Assert.Equal("************1111", PciDss.MaskPanCustomer("4111111111111111"));
            // Track masking drops the start and end sentinels and masks the PAN as elsewhere.
            // After the separator it keeps seven characters and stars the rest. Input with no
            // separator, such as "1234", comes back unchanged.
            Assert.Equal("B411111******1111^DOE/JOHN^2912101*********", PciDss.MaskTrack1("%B4111111111111111^DOE/JOHN^2912101123456789?"));
            Assert.Equal("411111******1111=2912101*****", PciDss.MaskTrack2(";4111111111111111=291210112345?"));
            Assert.Equal("411111******1111D2912101*****", PciDss.MaskTrack2("4111111111111111D291210112345"));
            Assert.Equal("1234", PciDss.MaskTrack2("1234"));
            Assert.Equal("***", PciDss.MaskCvvDigits("123"));
            Assert.Null(PciDss.MaskPan(null));
        }

        [Fact]
        public void HexBcdAndBinaryHelpers()
        {
            // Hex parsing ignores case and pads an odd-length string with a trailing zero nibble,
            // so "abC" gives AB C0. A non-hex character throws PTxCoreException.
            Assert.Equal(new byte[] { 0xAB, 0xC0 }, B2Utilities.StringToHexArray("abC"));
            Assert.Empty(B2Utilities.StringToHexArray(""));
            Assert.Throws<PTxCoreException>(() => B2Utilities.StringToHexArray("0G"));
            Assert.Equal("0A1B", B2Utilities.HexArrayToString(new byte[] { 0x0A, 0x1B }));
            Assert.Equal(0x42, B2Utilities.IntToBCD(42));
            // Only two decimal digits fit in one BCD byte, so 100 converts to 0.
            Assert.Equal(0, B2Utilities.IntToBCD(100));
            Assert.Equal(42, B2Utilities.BCDToInt(0x42));
            // The bitwise helpers work nibble by nibble: 0FF0 AND FF0F is 0F00, and XOR gives
            // F0FF.
            Assert.Equal("0F00", B2Utilities.BinaryAnd("0FF0", "FF0F", 16));
            Assert.Equal("F0FF", B2Utilities.BinaryXor("0FF0", "FF0F", 16));
            Assert.Equal("0A 1B ", B2Utilities.DisplayDebugHexArray(new byte[] { 0x0A, 0x1B }));

            // 18 bytes split into a 16-byte line and a 2-byte line, with 1-based offset ranges and
            // hex grouped by eight. The ASCII column after the tab shows ~ as a dot. An empty
            // buffer returns null.
            string trace = B2Utilities.FormatHexTraceBuffer("> ", System.Text.Encoding.ASCII.GetBytes("0123456789ABCDEFG~"), 18);
            string[] lines = trace.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("> 0001-0016   30 31 32 33 34 35 36 37  38 39", lines[0]);
            Assert.EndsWith("\t01234567 89ABCDEF", lines[0]);
            Assert.StartsWith("> 0017-0018   47 7E", lines[1]);
            Assert.EndsWith("\tG.", lines[1]);
            Assert.Null(B2Utilities.FormatHexTraceBuffer("> ", new byte[0], 0));

            string xml = B2Utilities.SerializeData(new SerializedSample { Name = "pad", Count = 3 });
            // The XML has no declaration or namespace attributes, and deserializing an empty
            // string gives an object with default properties instead of throwing.
            Assert.Equal("<SerializedSample><Name>pad</Name><Count>3</Count></SerializedSample>", xml);
            Assert.Equal(3, B2Utilities.DeserializeData<SerializedSample>(xml).Count);
            Assert.Null(B2Utilities.DeserializeData<SerializedSample>("").Name);
        }

        [Fact]
        public void HostStringListAndWrappedCounter()
        {
            // Elements are 1-based. Parsing trims each field and returns how many it read, which
            // is 3 of the 4 slots. Formatting adds a separator after each filled element, or after
            // every slot, including the empty fourth one, when the flag is true.
            var list = new StringList(4);
            Assert.Equal(3, list.SetDataElementString(" 0200 ,1250,USD"));
            Assert.Equal("0200", list.Get(1));
            Assert.Equal(1250, list.GetInt(2));
            Assert.Equal((byte)'U', list.GetByte(3));
            Assert.Equal("0200|1250|USD|", list.GetDataElementString("|"));
            Assert.Equal("0200|1250|USD||", list.GetDataElementString("|", true));
            list.Set(4, 7);
            // GetNum on the non-numeric "USD" throws a host transaction error.
            var e = Assert.Throws<PTxCoreException>(() => list.GetNum(3));
            Assert.StartsWith("Host transaction error! (StringList Encountered Non-Numeric Data)", e.Message);

            // The counter runs from 1 to 999 starting at 998. The increment after 999 wraps to 1,
            // not to 0.
            var counter = new WrappedInt(1, 999, 998);
            counter.Val++;
            Assert.Equal(999, counter.Val);
            counter.Val++;
            Assert.Equal(1, counter.Val);
            // With these arguments, 100 is stored as 99 and -1 is stored as 1, not as the lower
            // bound 0.
            var skipping = new WrappedInt(0, 99, 1, 99);
            skipping.Val = 100;
            Assert.Equal(99, skipping.Val);
            skipping.Val = -1;
            Assert.Equal(1, skipping.Val);
        }

        [Fact]
        public void EnumDescriptions()
        {
            Assert.Equal("Brand Not Present", Fallback.BrandNotPresent.ToDescription());
            Assert.Equal("Chip Error Reversal", ReversalType.ChipError.ToDescription());
            Assert.Equal("Francais", Language.French.ToDescription());
            Assert.Equal("No Host Selected", PTxCoreHostDriverType.None.ToDescription());
            Assert.Equal("No PINPad Selected", PTxCorePINPadDriverType.None.ToDescription());
        }

        [Fact]
        public void ExceptionNamesWhereItWasRaised()
        {
            // EnhancedMessage starts with the message and a newline, followed by a bracketed
            // location that gives the class, method and line.
            var e = Assert.Throws<PTxCoreException>(() => B2Utilities.StringToHexArray("XY"));
            Assert.Contains("[B2Utilities - StringToHexArray() - Line ", e.EnhancedMessage);
            Assert.StartsWith("Invalid Hex Data in StringToHexArray" + Environment.NewLine, e.EnhancedMessage);
        }

        [Fact]
        public void CommsAgentContractLoadsWithItsCallbackContract()
        {
            // WCF builds the contract by reflection, so this fails if the service or callback
            // attributes are wrong. It checks the callback contract type and that the GetOnlinePin
            // operation is present.
            ContractDescription contract = ContractDescription.GetContract(typeof(ICommsAgentPINPadApi));
            Assert.Equal(typeof(ICommsAgentPINPadApiEvents), contract.CallbackContractType);
            Assert.Contains(contract.Operations, o => o.Name == "GetOnlinePin");
        }
    }
}
