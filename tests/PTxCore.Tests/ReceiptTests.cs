using System;
using TELNOVO.PaymentTransactionEngine;
using TELNOVO.PaymentTransactionEngine.HostDrivers;
using Xunit;
using static TELNOVO.PaymentTransactionEngine.PTxCore;

namespace PTxCore.Tests
{
    public class ReceiptTests
    {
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
    }
}
