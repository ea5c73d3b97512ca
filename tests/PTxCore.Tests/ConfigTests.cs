/*
 * Exercises PTxCoreConfig: validation of a baseline configuration and of one broken setting at a
 * time, XML save and load of the settings and of the CA key, BIN and Visa DRL tables, and BIN and
 * AID lookups. It also covers currency formatting in LanguageUtils and the generic DriverSettings
 * files. ValidConfig builds on PTxCoreRulesTests.Config and adds one CA key, and that result is
 * the baseline most validation cases start from. Each test instance gets its own temporary folder,
 * which exists only once a test writes to it and is removed recursively in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TELNOVO.PaymentTransactionEngine;
using TELNOVO.PaymentTransactionEngine.PINPadDrivers;
using Xunit;
using static TELNOVO.PaymentTransactionEngine.PTxCore;

namespace PTxCore.Tests
{
    /// <summary>
    /// A plain settings type whose property initialisers are the defaults DriverSettings must write
    /// into a new file.
    /// </summary>
    public class DriverTestSettings
    {
        public string Port { get; set; } = "COM1";
        public int Baud { get; set; } = 9600;
    }

    public class DriverTestRecord
    {
        public string Key { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// A table type whose Records list holds the entries DriverSettings looks up by a named
    /// property.
    /// </summary>
    public class DriverTestTable
    {
        public string Name { get; set; } = "table";
        public List<DriverTestRecord> Records { get; set; } = new List<DriverTestRecord>();
    }

    public sealed class ConfigTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps tests apart. xUnit creates a new instance for each test,
        /// so no two tests share files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ptxcore-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The guard is needed because tests that never write leave the folder absent.
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        internal static PTxCoreConfig ValidConfig()
        {
            var config = PTxCoreRulesTests.Config();
            // The CA key is what makes Validate accept the rules-test settings. Clearing or
            // altering it is used below to provoke refusals.
            config.CAKeys.Add(new PTxCoreConfigCaKey { RID = "A000000003", Index = "92", Modulus = "ABCDEF0123", Exponent = "03", Hash = "0011AABB", ExpiryDate = "20301231" });
            return config;
        }

        [Fact]
        public void DefaultSettingsWithOneCaKeyAndOneBinRangeValidate()
        {
            var config = ValidConfig();
            config.Validate();
            // The default settings already include a contactless AID list, and its first entry is
            // checked here.
            Assert.Equal("A0000000031010", config.Contactless.SupportedAIDs[0].AID);
        }

        [Fact]
        public void SettingsSavedToXmlLoadBack()
        {
            var config = ValidConfig();
            config.Merchant.MerchantName = "Corner Shop";
            config.Terminal.EnableDebitCashback = true;
            config.Host.TerminalID = "T0000042";
            // The "sub" folder does not exist yet, so this test passes only if SaveToFile creates
            // the missing directories.
            string file = Path.Combine(_folder, "sub", "settings.xml");

            config.SaveToFile(file, "Settings");
            var loaded = new PTxCoreConfig();
            loaded.LoadFromFile(file, "Settings");

            Assert.Equal("Corner Shop", loaded.Merchant.MerchantName);
            Assert.True(loaded.Terminal.EnableDebitCashback);
            Assert.Equal("T0000042", loaded.Host.TerminalID);
            // Values the test never set are checked too, showing that defaults such as the first
            // AID and its contactless limit of 10000 survive the round trip.
            Assert.Equal("A0000000031010", loaded.EMV.SupportedAIDs[0].AID);
            Assert.Equal(10000, loaded.Contactless.SupportedAIDs[0].ContactlessTransactionLimit);
        }

        [Fact]
        public void LoadingAMissingOrBrokenFileRaisesTheOperatorMessage()
        {
            var config = new PTxCoreConfig();
            // The missing-file case runs before the folder exists. Both it and the truncated XML
            // below surface as PTxCoreException with the operator-facing prefix, not as IO or XML
            // exceptions.
            var e = Assert.Throws<PTxCoreException>(() => config.LoadFromFile(Path.Combine(_folder, "none.xml"), "Settings"));
            Assert.StartsWith("Load configuration file error!: ", e.Message);

            Directory.CreateDirectory(_folder);
            string broken = Path.Combine(_folder, "broken.xml");
            // The unclosed elements make this XML unreadable for both the settings loader and the
            // BIN table loader.
            File.WriteAllText(broken, "<Settings><Merchant>");
            Assert.Throws<PTxCoreException>(() => config.LoadFromFile(broken, "Settings"));
            e = Assert.Throws<PTxCoreException>(() => config.LoadBinTableFromFile(broken, "Bins"));
            Assert.StartsWith("Load BIN Table file error!: ", e.Message);
        }

        [Theory]
        [InlineData("terminal capabilities")]
        [InlineData("comms agent")]
        [InlineData("cashback bit")]
        [InlineData("e2ee")]
        [InlineData("tip and cashback")]
        [InlineData("empty bin table")]
        [InlineData("no ca key")]
        [InlineData("bad ca key")]
        [InlineData("interac contactless")]
        [InlineData("quickchip floor limit")]
        public void ValidateRefusesBrokenSettings(string fault)
        {
            var config = ValidConfig();
            // Each case breaks exactly one rule of an otherwise valid configuration, so the
            // refusal can only come from that rule.
            switch (fault)
            {
                // G is not a hex digit, so this capabilities string is malformed.
                case "terminal capabilities": config.EMV.TerminalCapabilities = "E0B8CG"; break;
                case "comms agent": config.CommsAgent.EnableCommsAgent = true; break;
                // Debit cashback is paired with a capabilities value whose first byte is 60. The
                // passing test below uses 70 with the same remaining bytes.
                case "cashback bit": config.Terminal.EnableDebitCashback = true; config.EMV.AddTerminalCapabilities = "6000F0F001"; break;
                case "e2ee": config.Terminal.E2EEMode = E2EEMode.IngenicoOAEP; break;
                // Tip prompting and credit cashback are refused as a combination, even though each
                // is set on a valid baseline.
                case "tip and cashback": config.Terminal.EnableTipPrompt = true; config.Terminal.EnableCreditCashback = true; break;
                case "empty bin table": config.BinTable.Clear(); break;
                case "no ca key": config.CAKeys.Clear(); break;
                // This RID has eight hex digits instead of the ten in the valid key.
                case "bad ca key": config.CAKeys[0].RID = "A0000003"; break;
                case "interac contactless": config.Contactless.SupportedAIDs.Add(new PTxCoreConfigContactlessAid { AID = "A0000002771010", AppVersion = "0001", TACDefault = "0000000000", TACDenial = "0000000000", TACOnline = "0000000000" }); break;
                case "quickchip floor limit": config.EMV.EnableQuickChip = true; break;
            }
            Assert.Throws<PTxCoreException>(() => config.Validate());
        }

        [Fact]
        public void CashbackPassesWithTheAdditionalCapabilityBitAndE2eeWithItsPad()
        {
            var config = ValidConfig();
            // This is the counterpart of the cashback and e2ee refusals. A first capabilities byte
            // of 70 lets cashback pass, and setting a PIN pad driver type alongside the E2EE mode
            // lets that mode pass.
            config.Terminal.EnableDebitCashback = true;
            config.EMV.AddTerminalCapabilities = "7000F0F001";
            config.Terminal.E2EEMode = E2EEMode.IngenicoOAEP;
            config.PINPad.PINPadDriverType = PTxCorePINPadDriverType.IngenicoUIA;
            config.Validate();
        }

        [Fact]
        public void TablesRoundTripThroughTheirFiles()
        {
            var config = ValidConfig();
            config.VisaDRLTable.Add(new PTxCoreConfigDynamicReaderLimit { AID = "A000000003", PID = "01", ContactlessTransactionLimit = 5000 });
            string keys = Path.Combine(_folder, "keys.xml"), bins = Path.Combine(_folder, "bins.xml"), drl = Path.Combine(_folder, "drl.xml");
            config.SaveCaKeysToFile(keys, "Keys");
            config.SaveBinTableToFile(bins, "Bins");
            config.SaveVisaDRLTableToFile(drl, "Drl");

            var loaded = new PTxCoreConfig();
            loaded.LoadCaKeysFromFile(keys, "Keys");
            loaded.LoadBinTableFromFile(bins, "Bins");
            loaded.LoadVisaDRLTableFromFile(drl, "Drl");

            Assert.Equal("ABCDEF0123", loaded.CAKeys[0].Modulus);
            Assert.Equal("499999", loaded.BinTable[0].High);
            Assert.Equal(CardBrand.Visa, loaded.BinTable[0].CardBrand);
            Assert.Equal(5000, loaded.VisaDRLTable[0].ContactlessTransactionLimit);
        }

        [Fact]
        public void BinRangeLookups()
        {
            var config = PTxCoreRulesTests.Config();
            // This range is inserted at index 0, ahead of the Visa range, so a PAN in
            // 450000-459999 matches both ranges and the plain lookup returns the first.
            config.BinTable.Insert(0, new PTxCoreConfigBinRange { CardBrand = CardBrand.VisaDebit, CardType = TxnClass.Debit, Low = "450000", High = "459999" });

            Assert.Equal(0, config.GetBinRange("4500001234567890"));
            Assert.Equal(1, config.GetBinRange("4111111111111111"));
            Assert.Equal(-1, config.GetBinRange("3111111111111111"));
            // A six-digit number is refused even though its digits lie in the Visa range, so the
            // lookup needs more than the BIN prefix alone.
            Assert.Equal(-1, config.GetBinRange("411111"));
            // Filtering by brand or type skips non-matching earlier ranges. For the same PAN, the
            // Visa brand and the Credit type both land on index 1, and the Debit type on 0.
            Assert.Equal(1, config.GetBinRangeByCardBrand("4500001234567890", CardBrand.Visa));
            Assert.Equal(-1, config.GetBinRangeByCardBrand("4111111111111111", CardBrand.Amex));
            Assert.Equal(1, config.GetBinRangeByCardType("4500001234567890", TxnClass.Credit));
            Assert.Equal(0, config.GetBinRangeByCardType("4500001234567890", TxnClass.Debit));
        }

        [Fact]
        public void AidLookupsArePrefixMatches()
        {
            var config = ValidConfig();
            // The configured AID must be a prefix of the card's AID. Extra trailing bytes still
            // match, but a card AID shorter than the configured one does not.
            Assert.Equal("A0000000031010", config.EMV.RetrieveAid("A0000000031010FF").AID);
            Assert.Null(config.EMV.RetrieveAid("A000000003"));
            Assert.Null(config.EMV.RetrieveAid("A0000000041010"));
            Assert.NotNull(config.Contactless.RetrieveAid("A0000000031010"));
            Assert.Null(config.Contactless.RetrieveAid("A0000000041010"));

            Assert.True(config.EMV.IsCardBrandSupported(CardBrand.VisaDebit));
            Assert.False(config.EMV.IsCardBrandSupported(CardBrand.MasterCard));
            Assert.True(config.Contactless.IsCardBrandSupported(CardBrand.Visa));
            Assert.False(config.Contactless.IsCardBrandSupported(CardBrand.Amex));
            Assert.False(config.Contactless.IsCardBrandSupported(CardBrand.JCB));
        }

        [Theory]
        [InlineData(CurrencyCode.UsaDollar840, 123456, "$1,234.56", 2, "USD")]
        [InlineData(CurrencyCode.Euro978, 1234, "12,34 €", 2, "EUR")]
        [InlineData(CurrencyCode.JapaneseYen392, 1234, "￥1,234", 0, "JPY")]
        [InlineData(CurrencyCode.IndianRupee356, 1234, "₹12.34", 2, "INR")]
        public void CurrencyFormatting(CurrencyCode currency, int amount, string text, int decimals, string iso)
        {
            // Cultures may put a narrow or ordinary no-break space between amount and symbol. Both
            // are turned into plain spaces so one expected string works across runtimes.
            Assert.Equal(text, LanguageUtils.GetAmountString(amount, currency).Replace("\u202f", " ").Replace("\u00a0", " "));
            // Decimal places drive the scaling: 1234 is 12.34 in euros or rupees but 1,234 yen,
            // since yen has none.
            Assert.Equal(decimals, LanguageUtils.GetCurrencyDecimalPlaces(currency));
            Assert.Equal(iso, LanguageUtils.GetCurrencyIsoSymbol(currency));
        }

        [Fact]
        public void UnsupportedCurrencyIsRefused()
        {
            // The message carries the rejected numeric code, here 999.
            var e = Assert.Throws<PTxCoreException>(() => LanguageUtils.GetAmountString(100, (CurrencyCode)999));
            Assert.StartsWith("Currency code not supported!: 999", e.Message);
            // Code 1 is refused by the ISO symbol lookup as well.
            Assert.Throws<PTxCoreException>(() => LanguageUtils.GetCurrencyIsoSymbol((CurrencyCode)1));
        }

        [Fact]
        public void DriverSettingsFileIsCreatedWithDefaultsAndKeepsEdits()
        {
            string file = Path.Combine(_folder, "driver", "settings.xml");
            var settings = new DriverSettings<DriverTestSettings>();
            // Open on a missing path returns true and writes a new file with the type's defaults,
            // creating the "driver" folder on the way.
            Assert.True(settings.Open(file));
            Assert.True(File.Exists(file));
            Assert.Equal("COM1", settings.DriverProperties.Port);

            settings.DriverProperties.Port = "/dev/ttyS1";
            settings.Save();
            var reopened = new DriverSettings<DriverTestSettings>();
            // A new instance reads the saved file. The edited port persists, and the untouched
            // baud keeps its default.
            reopened.Open(file);
            Assert.Equal("/dev/ttyS1", reopened.DriverProperties.Port);
            Assert.Equal(9600, reopened.DriverProperties.Baud);
        }

        [Fact]
        public void BrokenDriverSettingsFileIsSetAsideWithTheOperatorMessage()
        {
            Directory.CreateDirectory(_folder);
            string file = Path.Combine(_folder, "broken.xml");
            File.WriteAllText(file, "<DriverTestSettings><Port>");
            // A truncated file makes Open throw and leaves a file named with .error appended. The
            // next Open then succeeds, so a broken file blocks only one attempt.
            var e = Assert.Throws<PTxCoreException>(() => new DriverSettings<DriverTestSettings>().Open(file));
            Assert.StartsWith("Driver settings file error!(", e.Message);
            Assert.True(File.Exists(file + ".error"));
            Assert.True(new DriverSettings<DriverTestSettings>().Open(file));
        }

        [Fact]
        public void DriverSettingsRecordsByKey()
        {
            string file = Path.Combine(_folder, "table.xml");
            var table = new DriverSettings<DriverTestTable, DriverTestRecord>();
            table.Open(file);
            // GetRecord finds the record whose named property equals the value, or adds one with
            // that property set. Later calls return that same instance.
            DriverTestRecord added = table.GetRecord("Key", "lane1");
            Assert.Equal("lane1", added.Key);
            Assert.Same(added, table.GetRecord("Key", "lane1"));

            Assert.True(table.SetRecord("Key", "lane1", new DriverTestRecord { Key = "lane1", Count = 7 }));
            // SetRecord replaces only an existing record. An unknown key returns false, and
            // nothing is added.
            Assert.False(table.SetRecord("Key", "lane9", new DriverTestRecord()));
            table.Save();

            var reopened = new DriverSettings<DriverTestTable, DriverTestRecord>();
            reopened.Open(file);
            Assert.Equal(7, reopened.GetRecord("Key", "lane1").Count);
        }
    }
}
