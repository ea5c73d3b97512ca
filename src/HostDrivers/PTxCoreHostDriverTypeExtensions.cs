/*
 * Returns the Description attribute text of an enum value, or an empty string when its field has
 * none.
 */
using System.ComponentModel;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers
{
    public static class PTxCoreHostDriverTypeExtensions
    {
        public static string ToDescription(this PTxCoreHostDriverType value)
        {
            // A value that matches no declared name, such as an integer cast to the enum, makes
            // GetField return null, and the chained call then throws NullReferenceException.
            var attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : string.Empty;
        }
    }
}
