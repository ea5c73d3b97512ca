/*
 * Checks the localized texts for operator, PIN pad and receipt messages. The operator text follows
 * the global SystemLanguage setting, while PIN pad and receipt texts take the language as an
 * argument. The tests also count the embedded message resources, resolve every message ID in every
 * language, and print a merchant receipt for a French merchant.
 */
using System;
using System.Linq;
using TELNOVO.PaymentTransactionEngine;
using Xunit;
using Language = TELNOVO.PaymentTransactionEngine.PTxCore.Language;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PTxCore.Tests
{
    public class MessageTests
    {
        [Theory]
        [InlineData(Language.English, "Load configuration file error!")]
        [InlineData(Language.French, "Erreur de chargement du fichier de configuration!")]
        [InlineData(Language.Hebrew, "שגיאה בטעינת קובץ ההגדרות!")]
        public void OperatorTextFollowsTheSystemLanguage(Language language, string expected)
        {
            PTxCoreProperties.SystemLanguage = language;
            try
            {
                Assert.Equal(expected, Message.GetOperatorText(Message.OperatorMessageID.LOAD_CONFIG_FILE_ERROR));
            }
            finally
            {
                // English is restored in finally, so a failed assert cannot leave later tests in
                // another language.
                PTxCoreProperties.SystemLanguage = Language.English;
            }
        }

        [Theory]
        [InlineData(Language.English, "ENTER PIN")]
        [InlineData(Language.French, "SAISIR CODE")]
        [InlineData(Language.Hebrew, "הקש קוד סודי")]
        [InlineData((Language)7, "ENTER PIN")]
        public void PINPadTextIsLocalized(Language language, string expected)
        {
            Assert.Equal(expected, Message.GetPINPadText(Message.PINPadMessageID.ENTER_PIN, language));
        }

        [Theory]
        [InlineData(Language.English, "MERCHANT COPY")]
        [InlineData(Language.French, "COPIE DU MARCHAND")]
        [InlineData(Language.Hebrew, "MERCHANT COPY")]
        public void ReceiptTextIsLocalizedAndHebrewPrintsEnglish(Language language, string expected)
        {
            Assert.Equal(expected, Message.GetReceiptText(Message.ReceiptMessageID.MERCHANT_COPY, language));
        }

        [Fact]
        public void EveryMessageResolvesInEveryLanguage()
        {
            // Exactly eight embedded resources with the message prefix are expected, so adding or
            // dropping one fails this count.
            Assert.Equal(8, typeof(Message).Assembly.GetManifestResourceNames().Count(n => n.StartsWith("TELNOVO.PaymentTransactionEngine.Message")));
            foreach (Language language in Enum.GetValues(typeof(Language)))
            {
                PTxCoreProperties.SystemLanguage = language;
                try
                {
                    // NONE is skipped in every loop because it names no text.
                    foreach (Message.OperatorMessageID id in Enum.GetValues(typeof(Message.OperatorMessageID)).Cast<Message.OperatorMessageID>().Where(i => i != Message.OperatorMessageID.NONE))
                        Assert.False(string.IsNullOrEmpty(Message.GetOperatorText(id)), language + " " + id);
                }
                finally
                {
                    PTxCoreProperties.SystemLanguage = Language.English;
                }
                // PIN pad and receipt texts take the language directly, so they are checked
                // outside the try that sets the global setting.
                foreach (Message.PINPadMessageID id in Enum.GetValues(typeof(Message.PINPadMessageID)).Cast<Message.PINPadMessageID>().Where(i => i != Message.PINPadMessageID.NONE))
                    Assert.False(string.IsNullOrEmpty(Message.GetPINPadText(id, language)), language + " " + id);
                foreach (Message.ReceiptMessageID id in Enum.GetValues(typeof(Message.ReceiptMessageID)).Cast<Message.ReceiptMessageID>().Where(i => i != Message.ReceiptMessageID.NONE))
                    Assert.False(string.IsNullOrEmpty(Message.GetReceiptText(id, language)), language + " " + id);
            }
        }

        [Fact]
        public void MerchantReceiptInFrenchCarriesFrenchLabels()
        {
            var config = PTxCoreRulesTests.Config();
            // The receipt language comes from the merchant setting, not from SystemLanguage.
            config.Merchant.Language = Language.French;
            config.Host.TerminalID = "T1";
            string printed = ReceiptTests.Print(ReceiptTests.ApprovedEmvPurchase(), PrinterBase.PrinterEventType.ReceiptMerchantCopy, config);

            Assert.Contains("NO TERMINAL: T1", printed);
            Assert.Contains("ACHAT", printed);
            // The accented letter is printed as a numeric character reference, so the check
            // matches the escaped form.
            Assert.Contains("APPROUV&#201;E 123456", printed);
            Assert.Contains("COPIE DU MARCHAND", printed);
            Assert.Contains("TOTAL USD", printed);
            Assert.DoesNotContain("MERCHANT COPY", printed);
        }
    }
}
