/*
 * Returns the text of the DescriptionAttribute placed on a PTxCorePINPadDriverType member.
 */
using System.ComponentModel;

namespace TELNOVO.PaymentTransactionEngine.PINPadDrivers
{
    public static class PTxCorePINPadDriverTypeExtensions
    {
        public static string ToDescription(this PTxCorePINPadDriverType value)
        {
            // Looks up the enum field by the value's name; a member with no DescriptionAttribute
            // gets an empty string.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).
                GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : string.Empty;
        }
    }
}
