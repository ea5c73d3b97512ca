/*
 * Takes a card number, a YYMM expiry and an amount in minor units from the command line, runs them
 * through the PTxCore card checks and prints each result, then builds an ISO 8583 0200 purchase
 * request and prints it as hex. The configuration from step 1 and the tag set from step 2 are what
 * SetTxnClass, SetCardBrand and IsCashbackAllowed read, so both must be filled before step 3. Exit
 * code 2 means a wrong argument count, 1 a Luhn failure and 0 that the request was built.
 */
using System;
using System.Globalization;
using System.Text;
using TELNOVO.PaymentTransactionEngine;
using TELNOVO.PaymentTransactionEngine.HostDrivers;

namespace PTxCoreExample
{
    /// <summary>
    /// Checks a swiped card purchase with PTxCore and packs its ISO 8583 0200 request.
    /// Usage: PTxCoreExample PAN YYMM AMOUNT_IN_CENTS
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("Usage: PTxCoreExample PAN YYMM AMOUNT_IN_CENTS");
                // Exit code 2 marks a usage error, kept apart from 1 for a refused card.
                return 2;
            }
            string pan = args[0];
            string expiry = args[1];
            // int.Parse throws on a non-numeric or out-of-range amount. The value stays in minor
            // units, so 1250 is 12.50 in a two-decimal currency.
            int amount = int.Parse(args[2], CultureInfo.InvariantCulture);

            // 1. Settings: the defaults and a BIN table for the common card ranges.
            var config = new PTxCoreConfig();
            config.SetDefaultValues();
            config.BinTable.Add(new PTxCoreConfigBinRange { Name = "Visa", CardBrand = PTxCore.CardBrand.Visa, CardType = PTxCore.TxnClass.Credit, Low = "400000", High = "499999" });
            config.BinTable.Add(new PTxCoreConfigBinRange { Name = "MasterCard", CardBrand = PTxCore.CardBrand.MasterCard, CardType = PTxCore.TxnClass.Credit, Low = "510000", High = "559999" });
            config.BinTable.Add(new PTxCoreConfigBinRange { Name = "Amex", CardBrand = PTxCore.CardBrand.Amex, CardType = PTxCore.TxnClass.Credit, Low = "340000", High = "379999" });

            // 2. The swiped purchase.
            var tags = new TagsObject();
            tags.SetIntValue(TagsObject.Element.CARD_ENTRY_METHOD, (int)PTxCore.CardEntryMethod.Msr);
            tags.SetIntValue(TagsObject.Element.TXN_TYPE, (int)PTxCore.TxnType.Purchase);
            tags.SetStringValue(TagsObject.Element.t5A_APP_PAN, pan);
            tags.SetStringValue(TagsObject.Element.t5F24_EXPIRY_DATE, expiry);
            tags.SetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT, amount);
            tags.SetIntValue(TagsObject.Element.t5F2A_CURRENCY_CODE, (int)config.Merchant.CurrencyCode);
            // The date is written as YYMMDD and the time as HHMMSS from the local clock. The
            // invariant culture keeps the digits independent of the machine's settings.
            tags.SetStringValue(TagsObject.Element.t9A_TRANSACTION_DATE, DateTime.Now.ToString("yyMMdd", CultureInfo.InvariantCulture));
            tags.SetStringValue(TagsObject.Element.t9F21_TRANSACTION_TIME, DateTime.Now.ToString("HHmmss", CultureInfo.InvariantCulture));

            // 3. The card and transaction rules.
            bool luhn = PTxCore.Mod10Check(pan);
            Console.WriteLine("Luhn check:        " + (luhn ? "passed" : "FAILED"));
            // Only the Luhn result stops the run. A failed expiry check is printed as FAILED, but
            // processing continues.
            if (!luhn)
            {
                Console.WriteLine("Card number refused: it fails the Luhn check.");
                return 1;
            }
            Console.WriteLine("Expiry check:      " + (PTxCore.ExpiryDateCheck(expiry) ? "passed" : "FAILED"));
            // SetTxnClass reports whether an allowed class was found, and the class it chose is
            // read back from the TXN_CLASS tag. That tag is only read when the call returned true.
            bool classified = PTxCore.SetTxnClass(config, tags);
            Console.WriteLine("Transaction class: " + (classified ? ((PTxCore.TxnClass)tags.GetIntValue(TagsObject.Element.TXN_CLASS)).ToDescription() : "not allowed"));
            Console.WriteLine("Card brand:        " + PTxCore.SetCardBrand(config, tags).ToDescription());
            Console.WriteLine("Cashback allowed:  " + (PTxCore.IsCashbackAllowed(tags, config) ? "yes" : "no"));
            Console.WriteLine("Masked PAN:        " + PciDss.MaskPan(pan));
            Console.WriteLine("Amount:            " + LanguageUtils.GetAmountString(amount, config.Merchant.CurrencyCode));

            // 4. The ISO 8583 0200 request: PAN (2), processing code (3), amount (4), expiry (14).
            var functions = new HostEngineISO8583.BitMapFunction[129];
            functions[0] = new HostEngineISO8583.BitMapFunction(() => Encoding.ASCII.GetBytes("0200"), null);
            // Field 2 is length-prefixed with two digits, so a 16-digit PAN becomes "16" followed
            // by the PAN.
            functions[2] = new HostEngineISO8583.BitMapFunction(() => Encoding.ASCII.GetBytes(pan.Length.ToString("00", CultureInfo.InvariantCulture) + pan), null);
            functions[3] = new HostEngineISO8583.BitMapFunction(() => Encoding.ASCII.GetBytes("000000"), null);
            // The amount is zero-padded to twelve digits, so 1250 becomes 000000001250.
            functions[4] = new HostEngineISO8583.BitMapFunction(() => Encoding.ASCII.GetBytes(amount.ToString("000000000000", CultureInfo.InvariantCulture)), null);
            // The expiry is read back from the tag set, not from the argument, so it is whatever
            // step 2 stored.
            functions[14] = new HostEngineISO8583.BitMapFunction(() => Encoding.ASCII.GetBytes(tags.GetStringValue(TagsObject.Element.t5F24_EXPIRY_DATE)), null);
            var engine = new HostEngineISO8583(HostEngineISO8583.BitMapFormat.Binary, functions);
            // Read as a hex bitmap, 70 sets bits 2, 3 and 4 in the first byte and 04 sets bit 14
            // in the second byte. These match the four filled data slots.
            engine.Pack("7004000000000000");
            byte[] request = engine.Assemble();
            Console.WriteLine("ISO 8583 request:  " + B2Utilities.HexArrayToString(request));
            return 0;
        }
    }
}
