/*
 * Turns values of PTxCore's enums into readable text by reading the DescriptionAttribute placed on
 * each enum member. Every overload uses the same reflection lookup: the value's name selects its
 * static field on the enum type, the field's Description attributes are read, and the first one's
 * text is returned. A member without the attribute yields an empty string. The overloads cover the
 * enums that TxnRecord stores and the ones the host and PINPad interfaces take, so a record's
 * fields can be shown or logged as text.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace TELNOVO.PaymentTransactionEngine
{
  // Put an extension method to produce the Description attribute from one of our enums
  public static class TxnObjectExtensions
  {

    /// <summary>
    /// Returns the Description text of a TxnStatus member, or string.Empty when that member has no
    /// Description attribute.
    /// </summary>
    public static string ToDescription(this PTxCore.TxnStatus value)
    {
      // For a defined member, value.ToString() is the member name, so GetField finds the matching
      // public static field. A number cast to the enum that matches no member prints as digits,
      // GetField returns null, and the GetCustomAttributes call on it throws
      // NullReferenceException.
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      // Only the first attribute is used; DescriptionAttribute can be applied once per member, so
      // the array holds zero or one entry.
      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }

    /// <summary>
    /// Same lookup for TxnOutcome, the type TxnRecord.Outcome holds.
    /// </summary>
    public static string ToDescription(this PTxCore.TxnOutcome value)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }

    /// <summary>
    /// Same lookup for CardEntryMethod, matching TxnRecord.CardEntryMethod.
    /// </summary>
    public static string ToDescription(this PTxCore.CardEntryMethod value)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }

    /// <summary>
    /// Same lookup for TxnType, the type that IHost's Is*TransactionTypeAllowed checks and
    /// TxnRecord.TxnType use.
    /// </summary>
    public static string ToDescription(this PTxCore.TxnType value)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }

    /// <summary>
    /// Same lookup for CardBrand, matching TxnRecord.CardBrand.
    /// </summary>
    public static string ToDescription(this PTxCore.CardBrand value)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }

    /// <summary>
    /// Same lookup for TxnClass, which IHost's transaction checks also take.
    /// </summary>
    public static string ToDescription(this PTxCore.TxnClass value)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }

    public static string ToDescription(this PTxCore.Language value)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }

    public static string ToDescription(this PTxCore.DebitAccountType value)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }

    public static string ToDescription(this PTxCore.EbtAccountType value)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }

    public static string ToDescription(this PTxCore.HostResult value)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }

    public static string ToDescription(this PTxCore.Fallback value)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }

    public static string ToDescription(this PTxCore.EmvTxnData value)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }

    /// <summary>
    /// Same lookup for ReversalType, the argument of IHost.Reversal.
    /// </summary>
    public static string ToDescription(this PTxCore.ReversalType value)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }

    public static string ToDescription(this PTxCore.AvsResult value)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }

    public static string ToDescription(this PTxCore.CvvPresence value)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }

    /// <summary>
    /// Same lookup for CvvResult; like every overload here, an undefined numeric value throws
    /// instead of returning empty text.
    /// </summary>
    public static string ToDescription(this PTxCore.CvvResult value)
    {
      DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

      var descr = attributes.Length > 0 ? attributes[0].Description : string.Empty;
      return descr;
    }
  }
}
