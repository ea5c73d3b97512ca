/*
 * Holds one completed transaction as a flat record built from the configuration and the
 * transaction's tag set, plus its full tag map. The constructor copies identifiers, amounts, codes
 * and a masked PAN out of the tags, and starts the saf, voided and completed flags as false. Three
 * static scrub methods build new maps from a tag map without the sensitive authentication tags,
 * the cardholder tags, or both, using the two static tag lists. UpdatedTagsEventArgs carries a
 * list of tag items for events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace TELNOVO.PaymentTransactionEngine
{
  public class TxnRecord
  {
    /// <summary>
    /// Receives the whole map from tagsObj.ToMap(), so it can still hold the tags the scrub methods
    /// remove until a scrub result is stored in its place.
    /// </summary>
    public Dictionary<TagsObject.Element, string> TagsMap;

    private Guid id;
    public Guid ID { get { return id; } set { id = value; } }

    private string merchantId;
    public string MerchantID { get { return merchantId; } set { merchantId = value; } }

    private string terminalId;
    public string TerminalID { get { return terminalId; } set { terminalId = value; } }

    private string date;
    public string Date { get { return date; } set { date = value; } }

    private string time;
    public string Time { get { return time; } set { time = value; } }

    private PTxCore.TxnClass txnClass;
    public PTxCore.TxnClass TxnClass { get { return txnClass; } set { txnClass = value; } }

    private PTxCore.TxnType txnType;
    public PTxCore.TxnType TxnType { get { return txnType; } set { txnType = value; } }

    /// <summary>
    /// Read as a whole number from AUTHORIZATION_AMOUNT; no decimal part is kept.
    /// </summary>
    private Int32 authAmount;
    public Int32 AuthAmount { get { return authAmount; } set { authAmount = value; } }

    private PTxCore.CurrencyCode currencyCode;
    public PTxCore.CurrencyCode CurrencyCode { get { return currencyCode; } set { currencyCode = value; } }

    private PTxCore.TxnOutcome outcome;
    public PTxCore.TxnOutcome Outcome { get { return outcome; } set { outcome = value; } }

    private String approvalCode;
    public string ApprovalCode { get { return approvalCode; } set { approvalCode = value; } }

    private PTxCore.CardEntryMethod cardEntryMethod;
    public PTxCore.CardEntryMethod CardEntryMethod { get { return cardEntryMethod; } set { cardEntryMethod = value; } }

    private PTxCore.CardBrand cardBrand;
    public PTxCore.CardBrand CardBrand { get { return cardBrand; } set { cardBrand = value; } }

    private string maskedPan;
    public string MaskedPan { get { return maskedPan; } set { maskedPan = value; } }

    private bool safNotProcessed;
    public bool SafNotProcessed { get { return safNotProcessed; } set { safNotProcessed = value; } }

    private bool voided;
    public bool Voided { get { return voided; } set { voided = value; } }

    private bool completed;
    public bool Completed { get { return completed; } set { completed = value; } }

    #region Sensitive Data Constructs

    /// <summary>
    /// The seven tags ScrubSensitiveAuthenticationData and ScrubAllSensitiveData drop; shared by
    /// all instances and never changed in this class.
    /// </summary>
    private static readonly List<TagsObject.Element> _sensitiveAuthenticationDataTags = new List<TagsObject.Element>
    {
        TagsObject.Element.TRACK1_DATA,
        TagsObject.Element.t57_TRACK2_DATA,
        TagsObject.Element.CVV_DIGITS,
        TagsObject.Element.CVV_PRESENCE,
        TagsObject.Element.PIN_BLOCK,
        TagsObject.Element.NEW_PIN_BLOCK,
        TagsObject.Element.DUKPT_KSN
    };

    /// <summary>
    /// The four tags ScrubCardholderData and ScrubAllSensitiveData drop.
    /// </summary>
    private static readonly List<TagsObject.Element> _cardholderDataTags = new List<TagsObject.Element>
    {
        TagsObject.Element.t5A_APP_PAN,
        TagsObject.Element.t5F20_CARDHOLDER_NAME,
        TagsObject.Element.t5F30_SERVICE_CODE,
        TagsObject.Element.t5F24_EXPIRY_DATE
    };

    #endregion

    /// <summary>
    /// Leaves every field at its default, including a null TagsMap.
    /// </summary>
    public TxnRecord()
    { }

    /// <summary>
    /// Reads the merchant and terminal IDs from configObj.Host and everything else from tagsObj,
    /// and gives each record a fresh Guid as its ID.
    /// </summary>
    public TxnRecord(PTxCoreConfig configObj, TagsObject tagsObj)
    {
      ID = Guid.NewGuid();
      MerchantID = configObj.Host.MerchantID;
      TerminalID = configObj.Host.TerminalID;
      Date = tagsObj.GetStringValue(TagsObject.Element.t9A_TRANSACTION_DATE);
      Time = tagsObj.GetStringValue(TagsObject.Element.t9F21_TRANSACTION_TIME);
      // The enum casts accept any integer, including ones that match no member, so later
      // ToDescription calls on these fields may throw.
      TxnClass = (PTxCore.TxnClass)tagsObj.GetIntValue(TagsObject.Element.TXN_CLASS);
      TxnType = (PTxCore.TxnType)tagsObj.GetIntValue(TagsObject.Element.TXN_TYPE);
      AuthAmount = tagsObj.GetIntValue(TagsObject.Element.AUTHORIZATION_AMOUNT);
      CurrencyCode = (PTxCore.CurrencyCode)tagsObj.GetIntValue(TagsObject.Element.t5F2A_CURRENCY_CODE);
      Outcome = (PTxCore.TxnOutcome)tagsObj.GetIntValue(TagsObject.Element.TXN_OUTCOME);
      ApprovalCode = tagsObj.GetStringValue(TagsObject.Element.t89_APPROVAL_CODE);
      CardEntryMethod = (PTxCore.CardEntryMethod)tagsObj.GetIntValue(TagsObject.Element.CARD_ENTRY_METHOD);
      CardBrand = (PTxCore.CardBrand)tagsObj.GetIntValue(TagsObject.Element.CARD_BRAND);
      MaskedPan = PciDss.MaskPan(tagsObj.GetStringValue(TagsObject.Element.t5A_APP_PAN));
      // The three status flags always start false and are changed by later processing.
      SafNotProcessed = false;
      Voided = false;
      Completed = false;
      TagsMap = tagsObj.ToMap();
    }

    #region Data Protection Methods

    /// <summary>
    /// Returns null, not an empty map, for a null or empty input, so callers must check for null.
    /// Otherwise builds a new map and leaves the input untouched. Example: {TRACK1_DATA,
    /// t5A_APP_PAN, TXN_TYPE} gives {t5A_APP_PAN, TXN_TYPE}.
    /// </summary>
    public static Dictionary<TagsObject.Element, string> ScrubSensitiveAuthenticationData(Dictionary<TagsObject.Element, string> tagsMap)
    {
      // If there's no map, nothing to scrub
      if (tagsMap == null || tagsMap.Count == 0) return null;

      // If we have a map, remove all elements that are not to be stored after authorization.
      var scrubbedMap = new Dictionary<TagsObject.Element, string>();
      foreach (var entry in tagsMap)
      {
        if (!_sensitiveAuthenticationDataTags.Contains(entry.Key))
          scrubbedMap.Add(entry.Key, entry.Value);
      }
      return scrubbedMap;
    }

    /// <summary>
    /// Same shape as ScrubSensitiveAuthenticationData but drops the cardholder tags; the example
    /// map {TRACK1_DATA, t5A_APP_PAN, TXN_TYPE} gives {TRACK1_DATA, TXN_TYPE}.
    /// </summary>
    public static Dictionary<TagsObject.Element, string> ScrubCardholderData(Dictionary<TagsObject.Element, string> tagsMap)
    {
      // If there's no map, nothing to scrub
      if (tagsMap == null || tagsMap.Count == 0) return null;

      // If we have a map, remove all elements that are not to be stored after authorization.
      var scrubbedMap = new Dictionary<TagsObject.Element, string>();
      foreach (var entry in tagsMap)
      {
        if (!_cardholderDataTags.Contains(entry.Key))
          scrubbedMap.Add(entry.Key, entry.Value);
      }
      return scrubbedMap;
    }

    /// <summary>
    /// Drops a key found in either list, so the example map {TRACK1_DATA, t5A_APP_PAN, TXN_TYPE}
    /// keeps only TXN_TYPE. Null or empty input again returns null.
    /// </summary>
    public static Dictionary<TagsObject.Element, string> ScrubAllSensitiveData(Dictionary<TagsObject.Element, string> tagsMap)
    {
      // If there's no map, nothing to scrub
      if (tagsMap == null || tagsMap.Count == 0) return null;

      // If we have a map, remove all elements that are not to be stored after authorization.
      var scrubbedMap = new Dictionary<TagsObject.Element, string>();
      foreach (var entry in tagsMap)
      {
        if (!_cardholderDataTags.Contains(entry.Key) && !_sensitiveAuthenticationDataTags.Contains(entry.Key))
          scrubbedMap.Add(entry.Key, entry.Value);
      }
      return scrubbedMap;
    }

    #endregion
  }

  /// <summary>
  /// Event data holding the list reference it was given; the handler sees the same list object.
  /// </summary>
  public class UpdatedTagsEventArgs : EventArgs
  {
    private List<TagsObject.TagItem> _tagList;

    public List<TagsObject.TagItem> TagList
    {
      get
      {
        return _tagList;
      }
      set
      {
        _tagList = value;
      }
    }

    /// <summary>
    /// Stores the list as passed, with no check for null.
    /// </summary>
    public UpdatedTagsEventArgs(List<TagsObject.TagItem> tagList)
    {
      _tagList = tagList;
    }
  }
}
