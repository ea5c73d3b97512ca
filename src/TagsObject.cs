/*
 * Holds the data of one payment transaction as a list of TagItem entries keyed by the Element
 * enumeration, with at most one entry per Element and every value kept as text. The typed setters
 * all pass through SetStringValue. It ignores null or empty text. When the cryptogram or
 * cryptogram information data tag changes, it saves the previous value under the matching 1ST
 * member. It then raises UpdatedTagsEvent, as RemoveTag and RemoveAllTags also do, while FromMap
 * and the pruning step of ResetTransactionTags change the list silently. ToMap and FromMap convert
 * to and from a dictionary, and Clone builds a new object through that pair. TagItem carries one
 * id and value, serializes them as XML attributes, and renders the value for display: ToString
 * formats enumerated, date, time, amount and flag tags, and ToExtendedString lists the bits of
 * several EMV byte fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;
using static TELNOVO.PaymentTransactionEngine.PTxCore;

namespace TELNOVO.PaymentTransactionEngine
{
	/// <summary>
	/// Transaction Data Container, storing long list of tags of any length
	/// </summary>
    public class TagsObject : ICloneable
    {
        #region Constants
        /// <summary>
        /// GetIntValue returns this when a tag is absent, and ResetTransactionTags also stores it
        /// into HOST_RESULT, so a reader who gets -1 cannot tell an absent tag from a stored -1.
        /// </summary>
        public const int NotSet = -1;
        #endregion

        #region Event/Trigger
        /// <summary>
        /// Raised after each change made through SetStringValue, and so through every typed setter,
        /// after RemoveTag when a tag was actually found, and after RemoveAllTags. FromMap and the
        /// RemoveAll step of ResetTransactionTags change the list without raising it. A new object,
        /// including one returned by Clone, starts with no subscribers.
        /// </summary>
        public event EventHandler<UpdatedTagsEventArgs> UpdatedTagsEvent;
        #endregion

        #region Variables
        /// <summary>
        /// Backing store for all tags. Lookups scan it by TagID and take the first match, so the
        /// setters add an item only when none exists, which keeps one item per Element. FromMap
        /// refills it from dictionary keys, which are unique, so the rule still holds after a load.
        /// </summary>
        private List<TagItem> _tagList = new List<TagItem>();
        /// <summary>
        /// The only tags ResetTransactionTags keeps: its RemoveAll drops every item whose TagID is
        /// not in this list. The list is static and shared by all instances, so editing it changes
        /// what every reset keeps.
        /// </summary>
        private static readonly List<Element> _resetTransactionTags = new List<Element>
        {
            Element.TXN_TYPE,
            Element.INVOICE_NUMBER,
            Element.CARDHOLDER_LANGUAGE,
            Element.AUTHORIZATION_AMOUNT,
            Element.CASHBACK_AMOUNT,
            Element.t9A_TRANSACTION_DATE,
            Element.t9C_EMV_TXN_TYPE,
            Element.t9F21_TRANSACTION_TIME
        };
		#endregion

		/// <summary>
		/// TagsObject constructor
		/// </summary>
		public TagsObject()
		{
			_tagList.Clear();
            // Seeds four enumerated tags with "0", so GetIntValue and TagItem.ToString find a
            // number for them from the start instead of NotSet. No handler can be attached yet, so
            // the events these calls raise reach nobody.
            SetIntValue(Element.TXN_OUTCOME, 0);
            SetIntValue(Element.TXN_STATUS, 0);
            SetIntValue(Element.CARD_ENTRY_METHOD, 0);
            SetIntValue(Element.CARD_BRAND, 0);
		}

        /// <summary>
        /// Produces a separate copy. The new object first gets the constructor defaults, then
        /// FromMap clears them and loads this object's tags from ToMap, so a default tag appears in
        /// the copy only if this object still holds it. Fresh TagItem objects are created, so later
        /// changes on either object do not show in the other. Event subscribers are not carried
        /// over, and FromMap raises no event.
        /// </summary>
        public object Clone()
        {
            TagsObject tagsObject = new TagsObject();
            tagsObject.FromMap(ToMap());
            return tagsObject;
        }

        /// <summary>
        /// Remove Transaction and Result tags
        /// </summary>
        public void ResetTransactionTags()
        {
        	// Keeps only the tags named in _resetTransactionTags and discards all others, without
        	// raising UpdatedTagsEvent for this step. Example: with TXN_TYPE, PIN_BLOCK and
        	// TXN_STATUS present, only TXN_TYPE is left before the defaults below are added back.
        	_tagList.RemoveAll(x => _resetTransactionTags.Contains(x.TagID) == false);
            // None of these tags is in the keep list, so each call appends a fresh item after the
            // kept ones and raises UpdatedTagsEvent. The calls therefore also fix the order of
            // these items in the list.
            SetIntValue(Element.TXN_OUTCOME, 0);
            SetIntValue(Element.TXN_STATUS, 0);
            // HOST_RESULT is stored as "-1", the same value GetIntValue returns for an absent tag,
            // so readers see NotSet whether or not a host result was ever set.
            SetIntValue(Element.HOST_RESULT, NotSet);
            SetIntValue(Element.CARD_ENTRY_METHOD, 0);
            SetIntValue(Element.CARD_BRAND, 0);
            // Stored as "0", which GetBoolValue reads as false and TagItem.ToString shows as
            // "false".
            SetBoolValue(Element.SIGNATURE_REQUIRED, false);
        }

        /// <summary>
        /// Set String value for a tag.
        /// Setting an empty value or null is ignored
        /// </summary>
        /// <param name="tagID">Tag e.g. Element.DESCRIPTION</param>
        /// <param name="tagValue">string value</param>
        public void SetStringValue(Element tagID, string tagValue)
        {
            // Null or empty text returns before any change or event, so this method can never
            // clear a tag; RemoveTag is the way to drop one. SetIntValue and SetBoolValue always
            // pass non-empty text, so their calls are never skipped here.
            if (String.IsNullOrEmpty(tagValue)) return;

            TagItem tag;
            // Find yields null when no item has this id, which selects the add branch. Otherwise
            // the existing item is updated in place and keeps its position in the list.
            TagItem thisTag = GetTagItem(tagID);
            if (thisTag == null)
            {
                // A new tag is appended at the end, so the list order follows the order in which
                // tags were first set.
                tag = new TagItem(tagID, tagValue);
                _tagList.Add(tag);
            }
            else
            {
                // if value is different then keep a copy to 1st cryptogram tag
                if (tagID == Element.t9F26_CRYPTOGRAM && (thisTag = GetTagItem(Element.t9F26_CRYPTOGRAM)) != null 
                    && tagValue != thisTag.TagValue)
				{
					// Reached only when the cryptogram already exists and the new text differs
					// from it. The condition looks the same item up again, so thisTag is
					// unchanged. The older saved copy is removed, and the value still in place is
					// stored as t9F26_1ST_CRYPTOGRAM, so this copy must happen before the
					// assignment below. Example: setting AA, then BB, then CC leaves the 1ST tag
					// holding AA after BB and BB after CC. If a saved copy existed, RemoveTag
					// raises one extra event here.
					RemoveTag(Element.t9F26_1ST_CRYPTOGRAM);
					// GetStringValue reads the value that has not yet been overwritten, that is,
					// the previous cryptogram.
					tag = new TagItem(Element.t9F26_1ST_CRYPTOGRAM, GetStringValue(Element.t9F26_CRYPTOGRAM));
					_tagList.Add(tag);
				}
                // if value is different then keep a copy to 1st crypto info data tag
                else if (tagID == Element.t9F27_CRYPTO_INFO_DATA && (thisTag = GetTagItem(Element.t9F27_CRYPTO_INFO_DATA)) != null
                    && tagValue != thisTag.TagValue)
				{
					// Same pattern for the cryptogram information data. The value about to be
					// replaced moves to t9F27_1ST_CRYPTO_INFO_DATA and displaces any earlier copy.
					// Setting the same text again leaves the copy untouched, because the
					// inequality test fails.
					RemoveTag(Element.t9F27_1ST_CRYPTO_INFO_DATA);
					tag = new TagItem(Element.t9F27_1ST_CRYPTO_INFO_DATA, GetStringValue(Element.t9F27_CRYPTO_INFO_DATA));
					_tagList.Add(tag);
				}
                // Runs for every existing tag, after either copy branch or neither, so the new
                // text always replaces the old once the tag is found.
                thisTag.TagValue = tagValue;
            }

            // Raised once after the add or update. Handlers therefore see the new value, and when
            // a copy was made they also see the 1ST tag already holding the previous one.
            TriggerUpdatedTagsEvent();
        }

        /// <summary>
        /// Get String value of a tag
        /// </summary>
        /// <param name="tagID">Tag e.g. Element.CARDHOLDER_NAME</param>
        /// <returns>The string value or empty string if not found</returns>
        public string GetStringValue(Element tagID)
        {
            // An absent tag gives an empty string, the same text SetStringValue refuses to store.
            // An empty result therefore means absent, unless FromMap loaded an empty value.
            TagItem tag = GetTagItem(tagID);
            return (tag != null) ? tag.TagValue : "";
        }

        /// <summary>
        /// Set int value for a tag.
        /// </summary>
        /// <param name="tagID">Tag e.g. Element.HOST_RESULT</param>
        /// <param name="tagValue">int value</param>
        public void SetIntValue(Element tagID, int tagValue)
        {
            // The invariant culture gives plain digits with a leading "-" for negatives, for
            // example -1 becomes "-1". GetIntValue and the enumerated cases of TagItem.ToString
            // parse with the same culture, so the value reads back unchanged.
            SetStringValue(tagID, tagValue.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Get int value of a tag
        /// </summary>
        /// <param name="tagID">Tag e.g. Element.HOST_RESULT</param>
        /// <returns>The int value or -1 not found</returns>
        public int GetIntValue(Element tagID)
        {
            TagItem tag = GetTagItem(tagID);
            // Parses the stored text with Convert.ToInt32. It throws FormatException for
            // non-numeric text and OverflowException for text outside the int range, and a null
            // value loaded through FromMap reads as 0. Only a missing tag yields NotSet.
            return (tag != null) ? Convert.ToInt32(tag.TagValue, CultureInfo.InvariantCulture) : NotSet;
        }

        /// <summary>
        /// Set bool value for a tag.
        /// </summary>
        /// <param name="tagID">Tag e.g. TagsObject.Element.SIGNATURE_REQUIRED</param>
        /// <param name="tagValue">bool value</param>
        public void SetBoolValue(Element tagID, bool tagValue)
        {
            // Flags are kept as the text "1" or "0", the same form GetBoolValue and the boolean
            // cases of TagItem.ToString test for.
            SetStringValue(tagID, (tagValue ? "1" : "0"));
        }
        
        /// <summary>
        /// Get bool value of a tag
        /// </summary>
        /// <param name="tagID">Tag e.g. TagsObject.Element.SIGNATURE_REQUIRED</param>
        /// <returns>bool value or false if tag not found</returns>
        public bool GetBoolValue(Element tagID)
        {
            TagItem tag = GetTagItem(tagID);
            // Only the exact text "1" counts as true. "0", "true", "01" and an absent tag all give
            // false.
            return (tag != null && tag.TagValue == "1");
        }

        /// <summary>
        /// Remove tag
        /// </summary>
        /// <param name="tagID">Tag to remove</param>
        public void RemoveTag(Element tagID)
        {
            // Drops the single item for this id. When the tag is absent nothing changes and no
            // event is raised.
            TagItem tag = GetTagItem(tagID);
            if (tag != null)
            {
                _tagList.Remove(tag);
                TriggerUpdatedTagsEvent();
            }
        }

        /// <summary>
        /// Remove all tags
        /// </summary>
        public void RemoveAllTags()
        {
            // Clears every tag, including the status defaults the constructor seeded, so
            // GetIntValue returns NotSet for them afterwards. The event is raised even when the
            // list was already empty.
            _tagList.Clear();
            TriggerUpdatedTagsEvent();
        }

        /// <summary>
        /// Convert internal TagObject to a dictionary of Tags with values
        /// </summary>
        /// <returns></returns>
        public Dictionary<Element, string> ToMap()
        {
            // Builds a new dictionary from each id and value. Dictionary.Add would throw
            // ArgumentException on a repeated id, which the one-item-per-id rule kept by the
            // setters and FromMap prevents. Changing the returned map does not change this object.
            Dictionary<Element, string> map = new Dictionary<Element, string>();
            foreach (TagItem tag in _tagList) map.Add(tag.TagID, tag.TagValue);
            return map;
        }

        /// <summary>
        /// Convert a dictionary of Tags to the internal TagObject
        /// </summary>
        /// <param name="tagsMap"></param>
        public void FromMap(Dictionary<Element, string> tagsMap)
        {
            // Replaces the whole tag set with the map's entries. It skips the empty-value filter
            // and the 1ST-copy logic of SetStringValue, so empty or null values can be loaded
            // here, and it raises no UpdatedTagsEvent. Tags the constructor seeded are gone unless
            // the map carries them.
            _tagList.Clear();
            // Each entry becomes a new TagItem, so later edits to the map do not reach this
            // object. The list takes the map's enumeration order.
            foreach (KeyValuePair<Element, string> tagsMapEntry in tagsMap)
                _tagList.Add(new TagItem(tagsMapEntry.Key, tagsMapEntry.Value));
        }

        /// <summary>
        /// Find specific TAG based on ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private TagItem GetTagItem(Element id)
        {
            // Linear search that returns the first item with this id, or null when there is none.
            // Every getter and setter goes through it, so each call costs time in proportion to
            // the number of tags.
            return _tagList.Find(x => x.TagID == id);
        }

        /// <summary>
        /// Execute UpdatedTags event
        /// </summary>
        private void TriggerUpdatedTagsEvent()
        {
            // Handlers run synchronously on the caller's thread before the setter returns. Any
            // exception they throw is wrapped in a PTxCoreException whose text joins the operator
            // message for this error with the handler's message, and whose second argument is the
            // exception's type name. The tag change that led here is already in place when this
            // throws.
            try
            {
                if (UpdatedTagsEvent != null) UpdatedTagsEvent(this, new UpdatedTagsEventArgs(_tagList));
            }
            catch (Exception ex)
            {
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.TAGSOBJECT_DELEGATE_ERROR) + ": " + ex.Message, ex.GetType().Name);
            }
        }

        #region Tag Class
        /// <summary>
        /// TAG class
        /// </summary>
        public class TagItem
        {
            #region Variables
            /// <summary>
            /// One tag: an Element id and its text value. TagsObject keeps these in its list and
            /// hands the list to event handlers. XML serialization writes only the ID and Val
            /// attributes, and the parameterless constructor lets XmlSerializer create instances.
            /// </summary>
            private Element _tagID;
            private string _tagValue;
            #endregion

            #region Properties
            /// <summary>
            /// Get/Set TAG ID
            /// </summary>
            [XmlIgnore()]
            public Element TagID
            {
                // Excluded from XML so the id is written once, as the integer ID attribute, over
                // the same field.
                get { return _tagID; }
                set { _tagID = value; }
            }

            /// <summary>
            /// Get/Set INT Id
            /// </summary>
            [XmlAttribute("ID")]
            public int ID
            {
                // The integer value of the Element member. For example t9F26_CRYPTOGRAM is written
                // as 40742, which is 0x9F26. The setter casts any int, so a number with no
                // matching Element member is kept as it is.
                get { return (int)_tagID; }
                set { _tagID = (Element)value; }
            }

            /// <summary>
            /// Get/Set TAG Value
            /// </summary>
            [XmlAttribute("Val")]
            public string TagValue
            {
                // Plain get and set with no checks, so code holding a TagItem can change a value
                // without UpdatedTagsEvent being raised and without the empty-value filter.
                get { return _tagValue; }
                set { _tagValue = value; }
            }
            #endregion

            #region Class Methods
            /// <summary>
            /// Construct TAG class
            /// </summary>
            public TagItem()
            {
            }

            /// <summary>
            /// Construct TAG class
            /// </summary>
            /// <param name="id"></param>
            /// <param name="value"></param>
            public TagItem(Element id, string value)
            {
                // Stores the id and value as given. A null value is accepted here, unlike in
                // SetStringValue.
                _tagID = id;
                _tagValue = value;
            }

            /// <summary>
            /// Convert enumerated tag values to decription for easy reading
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // Picks a display form by tag id. Enumerated tags parse the text, cast the number
                // to their enum and pass it to ToDescription. Dates and times gain separators,
                // amounts go through LanguageUtils.GetAmountString, flag tags become "true" or
                // "false", and every other tag returns its raw text. A non-numeric value in an
                // enumerated tag makes Convert.ToInt32 throw FormatException.
                switch (_tagID)
                {
                    // ENUMERATED TAGS 
                    case Element.TXN_OUTCOME:				return ((TxnOutcome)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
                    case Element.TXN_STATUS:				return ((TxnStatus)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
                    case Element.TXN_CLASS:					return ((TxnClass)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
                    // TXN_TYPE and ORIGINAL_TXN_TYPE share the TxnType enum, so both show the same
                    // wording for the same number.
                    case Element.TXN_TYPE:
					case Element.ORIGINAL_TXN_TYPE:			return((TxnType)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
					case Element.CARD_ENTRY_METHOD:			return ((CardEntryMethod)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
                    case Element.CARD_BRAND:				return ((CardBrand)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
                    case Element.CARDHOLDER_LANGUAGE:		return ((Language)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
                    case Element.DEBIT_ACCOUNT_TYPE:		return ((DebitAccountType)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
                    case Element.HOST_RESULT:				return ((HostResult)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
                    case Element.HOST_REVERSAL_TYPE:		return ((ReversalType)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
                    case Element.FALLBACK:					return ((Fallback)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
                    case Element.EMV_DATA_FLAG:				return ((EmvTxnData)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
                    case Element.AVS_RESULT_CODE:			return ((AvsResult)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
                    case Element.CVV_PRESENCE:				return ((CvvPresence)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
                    case Element.CVV_RESULT_CODE:			return ((CvvResult)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
					
					// TIMES & DATE
					case Element.t5F24_EXPIRY_DATE:
					case Element.t5F25_APP_EFFECT_DATE:
					// Four characters become two pairs, for example "2512" gives "25/12". Six
					// characters become three pairs, for example "251231" gives "25/12/31". Any
					// other length is returned unchanged. The pairs keep their stored order and
					// are not rearranged.
					case Element.t9A_TRANSACTION_DATE:		if (_tagValue.Length == 4) return string.Format(CultureInfo.InvariantCulture, "{0}/{1}", _tagValue.Substring(0, 2), _tagValue.Substring(2, 2));
                                                            if (_tagValue.Length != 6) return _tagValue;
                                                            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", _tagValue.Substring(0, 2), _tagValue.Substring(2, 2), _tagValue.Substring(4, 2));
                    // Although it sits among the date cases, EBT_ACCOUNT_TYPE is decoded like the
                    // enumerated tags above, through EbtAccountType.
                    case Element.EBT_ACCOUNT_TYPE:			return ((EbtAccountType)Convert.ToInt32(_tagValue, CultureInfo.InvariantCulture)).ToDescription();
                    // Six characters become three colon-separated pairs, for example "143005"
                    // gives "14:30:05". Any other length is returned as it stands.
                    case Element.t9F21_TRANSACTION_TIME:	if (_tagValue.Length != 6) return _tagValue;
															return string.Format(CultureInfo.InvariantCulture, "{0}:{1}:{2}", _tagValue.Substring (0, 2), _tagValue.Substring (2, 2), _tagValue.Substring (4, 2));

                    // AMOUNTS
                    case Element.AUTHORIZATION_AMOUNT:
                    case Element.CASHBACK_AMOUNT:
                    case Element.TIP_AMOUNT:
                    case Element.COMMERCIAL_CARD_TAX_AMOUNT:
                    case Element.ORIGINAL_TXN_AMOUNT:
					case Element.t9F02_PRIMARY_AMOUNT:
					// This Convert.ToInt32 call passes no culture, so it parses with the current
					// culture. A value outside the int range throws OverflowException. How the
					// number is turned into amount text is left to LanguageUtils.GetAmountString.
					case Element.t9F03_SECONDARY_AMOUNT:	return LanguageUtils.GetAmountString(Convert.ToInt32(_tagValue));

                    // BOOLEAN
                    case Element.SIGNATURE_REQUIRED:
                    case Element.HOST_DOWNLOAD_REQUIRED:
                    case Element.COMMERCIAL_CARD:
                    case Element.EMV_MERCHANT_OVERRIDE_FORCE_DECLINE:
                    case Element.EMV_MERCHANT_OVERRIDE_FORCE_ONLINE:
                    case Element.EMV_MERCHANT_OVERRIDE_BLACKLIST:
                    case Element.EMV_MERCHANT_OVERRIDE_EXCEEDS_FLOORLIMIT:
                    case Element.EMV_MERCHANT_OVERRIDE_RANDOM_SELECTION:
                                                            // Same test as GetBoolValue: only the exact text "1"
                                                            // prints "true", and anything else prints "false".
                                                            if (_tagValue == "1") return "true"; else return "false";

                    // DEFAULT
                    default: return _tagValue;
                }
            }

            /// <summary>
            /// Decodes certain EMV tag values
            /// </summary>
            /// <returns></returns>
            public List<string> ToExtendedString()
            {
                // Returns null for a null value and an empty list for tags without a decoder or
                // with a value too short to decode, so callers must handle both. Each decoder gets
                // bytes from B2Utilities.StringToHexArray and adds one line per bit or field. The
                // line shows the '0' or '1' character from GetBitValue and the meaning written in
                // its string, with Bit8 as the most significant bit of a byte.
                if (_tagValue == null) return null;

                List<string> tagValues = new List<string>();
                switch (_tagID)
                {
                    // Application Interchange Profile (AIP)                    
                    case Element.t82_AIP:
                        {
                            byte[] aipBytes = B2Utilities.StringToHexArray(_tagValue);
                            // Fewer than two bytes returns the empty list, which keeps the
                            // indexing below in range. Bytes past the second are not decoded.
                            if (aipBytes.Length < 2) return tagValues;

                            // AIP BYTE 1
                            tagValues.Add(string.Format("Byte1 Bit8: {0} - RFU", GetBitValue(aipBytes[0], 8)));
                            tagValues.Add(string.Format("      Bit7: {0} - SDA supported", GetBitValue(aipBytes[0], 7)));
                            tagValues.Add(string.Format("      Bit6: {0} - DDA supported", GetBitValue(aipBytes[0], 6)));
                            tagValues.Add(string.Format("      Bit5: {0} - Cardholder verification is supported", GetBitValue(aipBytes[0], 5)));
                            tagValues.Add(string.Format("      Bit4: {0} - Terminal risk management is to be performed", GetBitValue(aipBytes[0], 4)));
                            tagValues.Add(string.Format("      Bit3: {0} - Issuer authentication is supported", GetBitValue(aipBytes[0], 3)));
                            tagValues.Add(string.Format("      Bit2: {0} - RFU", GetBitValue(aipBytes[0], 2)));
                            tagValues.Add(string.Format("      Bit1: {0} - CDA supported", GetBitValue(aipBytes[0], 1)));

                            // AIP BYTE 2
                            tagValues.Add(string.Format("Byte2 Bit8: {0} - RFU", GetBitValue(aipBytes[1], 8)));
                            tagValues.Add(string.Format("      Bit7: {0} - RFU", GetBitValue(aipBytes[1], 7)));
                            tagValues.Add(string.Format("      Bit6: {0} - RFU", GetBitValue(aipBytes[1], 6)));
                            tagValues.Add(string.Format("      Bit5: {0} - RFU", GetBitValue(aipBytes[1], 5)));
                            tagValues.Add(string.Format("      Bit4: {0} - RFU", GetBitValue(aipBytes[1], 4)));
                            tagValues.Add(string.Format("      Bit3: {0} - RFU", GetBitValue(aipBytes[1], 3)));
                            tagValues.Add(string.Format("      Bit2: {0} - RFU", GetBitValue(aipBytes[1], 2)));
                            tagValues.Add(string.Format("      Bit1: {0} - RFU", GetBitValue(aipBytes[1], 1)));
                            break;
                        }
                    // Terminal Verification Result (TVR)                  
                    case Element.t95_TVR:                   
                    // The TVR and the three issuer action codes share one five-byte layout, so
                    // this single decoder serves all four tags.
                    case Element.t9F0D_IAC_DEFAULT:         
                    case Element.t9F0E_IAC_DENIAL:
                    case Element.t9F0F_IAC_ONLINE:
                        {
                            byte[] tvrBytes = B2Utilities.StringToHexArray(_tagValue);
                            // All five bytes are needed. A shorter value yields an empty list
                            // rather than a partial decode.
                            if (tvrBytes.Length < 5) return tagValues;

                            // TVR BYTE 1
                            tagValues.Add(string.Format("Byte1 Bit8: {0} - Offline data authentication was not performed", GetBitValue(tvrBytes[0], 8)));
                            tagValues.Add(string.Format("      Bit7: {0} - SDA failed", GetBitValue(tvrBytes[0], 7)));
                            tagValues.Add(string.Format("      Bit6: {0} - ICC data missing", GetBitValue(tvrBytes[0], 6)));
                            tagValues.Add(string.Format("      Bit5: {0} - Card appears on terminal exception file 21", GetBitValue(tvrBytes[0], 5)));
                            tagValues.Add(string.Format("      Bit4: {0} - DDA failed", GetBitValue(tvrBytes[0], 4)));
                            tagValues.Add(string.Format("      Bit3: {0} - CDA failed", GetBitValue(tvrBytes[0], 3)));
                            tagValues.Add(string.Format("      Bit2: {0} - SDA Selected", GetBitValue(tvrBytes[0], 2)));
                            tagValues.Add(string.Format("      Bit1: {0} - RFU", GetBitValue(tvrBytes[0], 1)));

                            // TVR BYTE 2
                            tagValues.Add(string.Format("Byte2 Bit8: {0} - ICC and terminal have different application versions", GetBitValue(tvrBytes[1], 8)));
                            tagValues.Add(string.Format("      Bit7: {0} - Expired application", GetBitValue(tvrBytes[1], 7)));
                            tagValues.Add(string.Format("      Bit6: {0} - Application not yet effective", GetBitValue(tvrBytes[1], 6)));
                            tagValues.Add(string.Format("      Bit5: {0} - Requested service not allowed for card product", GetBitValue(tvrBytes[1], 5)));
                            tagValues.Add(string.Format("      Bit4: {0} - New card", GetBitValue(tvrBytes[1], 4)));
                            tagValues.Add(string.Format("      Bit3: {0} - RFU", GetBitValue(tvrBytes[1], 3)));
                            tagValues.Add(string.Format("      Bit2: {0} - RFU", GetBitValue(tvrBytes[1], 2)));
                            tagValues.Add(string.Format("      Bit1: {0} - RFU", GetBitValue(tvrBytes[1], 1)));

                            // TVR BYTE 3
                            tagValues.Add(string.Format("Byte3 Bit8: {0} - Cardholder verification was not successful", GetBitValue(tvrBytes[2], 8)));
                            tagValues.Add(string.Format("      Bit7: {0} - Unrecognised CVM", GetBitValue(tvrBytes[2], 7)));
                            tagValues.Add(string.Format("      Bit6: {0} - PIN Try Limit exceeded", GetBitValue(tvrBytes[2], 6)));
                            tagValues.Add(string.Format("      Bit5: {0} - PIN entry required and PIN pad not present or not working", GetBitValue(tvrBytes[2], 5)));
                            tagValues.Add(string.Format("      Bit4: {0} - PIN entry required, PIN pad present, but PIN was not entered", GetBitValue(tvrBytes[2], 4)));
                            tagValues.Add(string.Format("      Bit3: {0} - Online PIN entered", GetBitValue(tvrBytes[2], 3)));
                            tagValues.Add(string.Format("      Bit2: {0} - RFU", GetBitValue(tvrBytes[2], 2)));
                            tagValues.Add(string.Format("      Bit1: {0} - RFU", GetBitValue(tvrBytes[2], 1)));

                            // TVR BYTE 4
                            tagValues.Add(string.Format("Byte4 Bit8: {0} - Transaction exceeds floor limit", GetBitValue(tvrBytes[3], 8)));
                            tagValues.Add(string.Format("      Bit7: {0} - Lower consecutive offline limit exceeded", GetBitValue(tvrBytes[3], 7)));
                            tagValues.Add(string.Format("      Bit6: {0} - Upper consecutive offline limit exceeded", GetBitValue(tvrBytes[3], 6)));
                            tagValues.Add(string.Format("      Bit5: {0} - Transaction selected randomly for online processing", GetBitValue(tvrBytes[3], 5)));
                            tagValues.Add(string.Format("      Bit4: {0} - Merchant forced transaction online", GetBitValue(tvrBytes[3], 4)));
                            tagValues.Add(string.Format("      Bit3: {0} - RFU", GetBitValue(tvrBytes[3], 3)));
                            tagValues.Add(string.Format("      Bit2: {0} - RFU", GetBitValue(tvrBytes[3], 2)));
                            tagValues.Add(string.Format("      Bit1: {0} - RFU", GetBitValue(tvrBytes[3], 1)));

                            // TVR BYTE 5
                            tagValues.Add(string.Format("Byte5 Bit8: {0} - Default TDOL used", GetBitValue(tvrBytes[4], 8)));
                            tagValues.Add(string.Format("      Bit7: {0} - Issuer authentication failed", GetBitValue(tvrBytes[4], 7)));
                            tagValues.Add(string.Format("      Bit6: {0} - Script processing failed before final GENERATE AC", GetBitValue(tvrBytes[4], 6)));
                            tagValues.Add(string.Format("      Bit5: {0} - Script processing failed after final GENERATE AC", GetBitValue(tvrBytes[4], 5)));
                            tagValues.Add(string.Format("      Bit4: {0} - RFU", GetBitValue(tvrBytes[4], 4)));
                            tagValues.Add(string.Format("      Bit3: {0} - RFU", GetBitValue(tvrBytes[4], 3)));
                            tagValues.Add(string.Format("      Bit2: {0} - RFU", GetBitValue(tvrBytes[4], 2)));
                            tagValues.Add(string.Format("      Bit1: {0} - RFU", GetBitValue(tvrBytes[4], 1)));
                            break;
                        }
                    // Transaction Status Indicator (TSI)
                    case Element.t9B_TSI:
                        {
                            byte[] tsiBytes = B2Utilities.StringToHexArray(_tagValue);
                            // Two bytes are needed. Only the first byte carries labelled bits;
                            // every bit of the second is listed as RFU.
                            if (tsiBytes.Length < 2) return tagValues;

                            // TSI BYTE 1
                            tagValues.Add(string.Format("Byte1 Bit8: {0} - Offline data authentication was performed", GetBitValue(tsiBytes[0], 8)));
                            tagValues.Add(string.Format("      Bit7: {0} - Cardholder verification was performed", GetBitValue(tsiBytes[0], 7)));
                            tagValues.Add(string.Format("      Bit6: {0} - Card risk management was performed", GetBitValue(tsiBytes[0], 6)));
                            tagValues.Add(string.Format("      Bit5: {0} - Issuer authentication was performed", GetBitValue(tsiBytes[0], 5)));
                            tagValues.Add(string.Format("      Bit4: {0} - Terminal risk management was performed", GetBitValue(tsiBytes[0], 4)));
                            tagValues.Add(string.Format("      Bit3: {0} - Script processing was performed", GetBitValue(tsiBytes[0], 3)));
                            tagValues.Add(string.Format("      Bit2: {0} - RFU", GetBitValue(tsiBytes[0], 2)));
                            tagValues.Add(string.Format("      Bit1: {0} - RFU", GetBitValue(tsiBytes[0], 1)));

                            // TSI BYTE 2
                            tagValues.Add(string.Format("Byte2 Bit8: {0} - RFU", GetBitValue(tsiBytes[1], 8)));
                            tagValues.Add(string.Format("      Bit7: {0} - RFU", GetBitValue(tsiBytes[1], 7)));
                            tagValues.Add(string.Format("      Bit6: {0} - RFU", GetBitValue(tsiBytes[1], 6)));
                            tagValues.Add(string.Format("      Bit5: {0} - RFU", GetBitValue(tsiBytes[1], 5)));
                            tagValues.Add(string.Format("      Bit4: {0} - RFU", GetBitValue(tsiBytes[1], 4)));
                            tagValues.Add(string.Format("      Bit3: {0} - RFU", GetBitValue(tsiBytes[1], 3)));
                            tagValues.Add(string.Format("      Bit2: {0} - RFU", GetBitValue(tsiBytes[1], 2)));
                            tagValues.Add(string.Format("      Bit1: {0} - RFU", GetBitValue(tsiBytes[1], 1)));
                            break;
                        }
                    // Application Usage Control (AUC)
                    case Element.t9F07_APPLICATION_USAGE_CONTROL:
                        {
                            byte[] aucBytes = B2Utilities.StringToHexArray(_tagValue);
                            // Two bytes are needed, one per group of usage flags. Extra bytes are
                            // ignored.
                            if (aucBytes.Length < 2) return tagValues;

                            // AUC BYTE 1
                            tagValues.Add(string.Format("Byte1 Bit8: {0} - Valid for domestic cash transactions", GetBitValue(aucBytes[0], 8)));
                            tagValues.Add(string.Format("      Bit7: {0} - Valid for international cash transactions", GetBitValue(aucBytes[0], 7)));
                            tagValues.Add(string.Format("      Bit6: {0} - Valid for domestic goods", GetBitValue(aucBytes[0], 6)));
                            tagValues.Add(string.Format("      Bit5: {0} - Valid for international goods", GetBitValue(aucBytes[0], 5)));
                            tagValues.Add(string.Format("      Bit4: {0} - Valid for domestic services", GetBitValue(aucBytes[0], 4)));
                            tagValues.Add(string.Format("      Bit3: {0} - Valid for international services", GetBitValue(aucBytes[0], 3)));
                            tagValues.Add(string.Format("      Bit2: {0} - Valid at ATMs", GetBitValue(aucBytes[0], 2)));
                            tagValues.Add(string.Format("      Bit1: {0} - Valid at terminals other than ATMs", GetBitValue(aucBytes[0], 1)));

                            // AUC BYTE 2
                            tagValues.Add(string.Format("Byte2 Bit8: {0} - Domestic cashback allowed", GetBitValue(aucBytes[1], 8)));
                            tagValues.Add(string.Format("      Bit7: {0} - International cashback allowed", GetBitValue(aucBytes[1], 7)));
                            tagValues.Add(string.Format("      Bit6: {0} - RFU", GetBitValue(aucBytes[1], 6)));
                            tagValues.Add(string.Format("      Bit5: {0} - RFU", GetBitValue(aucBytes[1], 5)));
                            tagValues.Add(string.Format("      Bit4: {0} - RFU", GetBitValue(aucBytes[1], 4)));
                            tagValues.Add(string.Format("      Bit3: {0} - RFU", GetBitValue(aucBytes[1], 3)));
                            tagValues.Add(string.Format("      Bit2: {0} - RFU", GetBitValue(aucBytes[1], 2)));
                            tagValues.Add(string.Format("      Bit1: {0} - RFU", GetBitValue(aucBytes[1], 1)));
                            break;
                        }
                    // Cryptgram Information Data (CID)
                    case Element.t9F27_CRYPTO_INFO_DATA:
                    // The saved first-result copy decodes exactly like the current value, so both
                    // can be listed side by side.
                    case Element.t9F27_1ST_CRYPTO_INFO_DATA:
                        {
                            byte[] cidBytes = B2Utilities.StringToHexArray(_tagValue);

                            // Masking with 0xC0 keeps bits 8 and 7 as the cryptogram type.
                            // Example: a byte of 0x41 gives 0x40 and the TC line, and below, its
                            // low three bits give 1 and the Service Not Allowed line.
                            byte cryptoType = (byte)(cidBytes[0] & 0xC0);
                            if (cryptoType == 0x40) tagValues.Add("Bit8-7: '40' - TC (Approved)");
                            else if (cryptoType == 0x80) tagValues.Add("Bit8-7: '80' - ARQC (Go Online)");
                            else if (cryptoType == 0x00) tagValues.Add("Bit8-7: '00' - AAC (Declined)");
                            else if (cryptoType == 0xC0) tagValues.Add("Bit8-7: 'C0' - AAR (Referral)");
                            else tagValues.Add(string.Format(CultureInfo.InvariantCulture, "Bit8-7: '{0:X}' - Unknown Cryptogram Type", cryptoType));

                            // Bits 6 and 5 are printed together as two characters, for example
                            // "00".
                            tagValues.Add(string.Format(CultureInfo.InvariantCulture, "Bit6-5: {0}{1} - Reserved For Future Use", GetBitValue(cidBytes[0], 6), GetBitValue(cidBytes[0], 5)));
                            tagValues.Add(string.Format("Bit4  : {0} - Advice Required", GetBitValue(cidBytes[0], 4)));
                            
                            // Masking with 0x07 keeps bits 3 to 1, a value from 0 to 7. Values 4
                            // to 7 fall to the unknown line, which prints them in hex.
                            byte adviceValue = (byte)(cidBytes[0] & 0x07);
                            if (adviceValue == 0) tagValues.Add("Bit3-1: '00' - No Advice Given");
                            else if (adviceValue == 1) tagValues.Add("Bit3-1: '01' - Service Not Allowed");
                            else if (adviceValue == 2) tagValues.Add("Bit3-1: '02' - PIN Try Limit Exceeded");
                            else if (adviceValue == 3) tagValues.Add("Bit3-1: '03' - Issuer Authentication Failed");
                            else tagValues.Add(string.Format(CultureInfo.InvariantCulture, "Bit3-1: '{0:X}' - Unknown Advice Type", adviceValue));
                            break;
                        }
                    // EMV Terminal Capabilities
                    case Element.t9F33_TERMINAL_CAPABILITIES:
                        {
                            byte[] capBytes = B2Utilities.StringToHexArray(_tagValue);
                            // Three bytes are needed, one per capability group. A shorter value
                            // returns the empty list.
                            if (capBytes.Length < 3) return tagValues;

                            // CAPABILITIES BYTE 1
                            tagValues.Add(string.Format("Byte1 Bit8: {0} - Manual Key Entry", GetBitValue(capBytes[0], 8)));
                            tagValues.Add(string.Format("      Bit7: {0} - Magnetic Stripe", GetBitValue(capBytes[0], 7)));
                            tagValues.Add(string.Format("      Bit6: {0} - IC with Contacts", GetBitValue(capBytes[0], 6)));
                            tagValues.Add(string.Format("      Bit5: {0} - RFU", GetBitValue(capBytes[0], 5)));
                            tagValues.Add(string.Format("      Bit4: {0} - RFU", GetBitValue(capBytes[0], 4)));
                            tagValues.Add(string.Format("      Bit3: {0} - RFU", GetBitValue(capBytes[0], 3)));
                            tagValues.Add(string.Format("      Bit2: {0} - RFU", GetBitValue(capBytes[0], 2)));
                            tagValues.Add(string.Format("      Bit1: {0} - RFU", GetBitValue(capBytes[0], 1)));

                            // CAPABILITIES BYTE 2
                            tagValues.Add(string.Format("Byte2 Bit8: {0} - Plain Text PIN for ICC Verification", GetBitValue(capBytes[1], 8)));
                            tagValues.Add(string.Format("      Bit7: {0} - Enciphered PIN for Online Verification", GetBitValue(capBytes[1], 7)));
                            tagValues.Add(string.Format("      Bit6: {0} - Signature (Paper)", GetBitValue(capBytes[1], 6)));
                            tagValues.Add(string.Format("      Bit5: {0} - Enciphered PIN for Offline Verification", GetBitValue(capBytes[1], 5)));
                            tagValues.Add(string.Format("      Bit4: {0} - No CVM", GetBitValue(capBytes[1], 4)));
                            tagValues.Add(string.Format("      Bit3: {0} - RFU", GetBitValue(capBytes[1], 3)));
                            tagValues.Add(string.Format("      Bit2: {0} - RFU", GetBitValue(capBytes[1], 2)));
                            tagValues.Add(string.Format("      Bit1: {0} - RFU", GetBitValue(capBytes[1], 1)));

                            // CAPABILITIES BYTE 3
                            tagValues.Add(string.Format("Byte3 Bit8: {0} - Static Data Authentication", GetBitValue(capBytes[2], 8)));
                            tagValues.Add(string.Format("      Bit7: {0} - Dynamic Data Authentication", GetBitValue(capBytes[2], 7)));
                            tagValues.Add(string.Format("      Bit6: {0} - Card Capture", GetBitValue(capBytes[2], 6)));
                            tagValues.Add(string.Format("      Bit5: {0} - RFU", GetBitValue(capBytes[2], 5)));
                            tagValues.Add(string.Format("      Bit4: {0} - Combined DDA/AC Supported", GetBitValue(capBytes[2], 4)));
                            tagValues.Add(string.Format("      Bit3: {0} - RFU", GetBitValue(capBytes[2], 3)));
                            tagValues.Add(string.Format("      Bit2: {0} - RFU", GetBitValue(capBytes[2], 2)));
                            tagValues.Add(string.Format("      Bit1: {0} - RFU", GetBitValue(capBytes[2], 1)));
                            break;
                        }
                    // CVM Results 
                    case Element.t9F34_CVM:
                        {
                            byte[] cvmBytes = B2Utilities.StringToHexArray(_tagValue);
                            // Three bytes are needed: the method code with its failure rule, the
                            // condition, and the result.
                            if (cvmBytes.Length < 3) return tagValues;

                            tagValues.Add(string.Format("Byte1 Bit8: {0} - RFU", GetBitValue(cvmBytes[0], 8)));
                            // GetBitValue returns a character, so it is compared with '1' and not
                            // with the number 1.
                            if (GetBitValue(cvmBytes[0], 7) == '1') tagValues.Add("      Bit7: 1 - Apply succeeding CVR if CVM Unsuccessful");
                            else tagValues.Add("      Bit7: 0 - Fail Cardholder Verification if CVM Unsuccessful");
                            // Masking with 0x3F keeps the low six bits as the method code.
                            // Example: 0x5E has bit 7 set, so the succeeding-CVR line is added,
                            // and 0x5E & 0x3F is 0x1E, which gives the signature line.
                            switch (cvmBytes[0] & 0x3F)
                            {
                                case 0x00: tagValues.Add("      Bit6-1: '00' - Fail CVM Processing"); break;
                                case 0x01: tagValues.Add("      Bit6-1: '01' - Plain Text PIN Verification Performed by ICC"); break;
                                case 0x02: tagValues.Add("      Bit6-1: '02' - Enciphered PIN Verified Online"); break;
                                case 0x03: tagValues.Add("      Bit6-1: '03' - Plain Text PIN Verification Performed by ICC and Signature (Paper)"); break;
                                case 0x04: tagValues.Add("      Bit6-1: '04' - Enciphered PIN Verification Performed by ICC"); break;
                                case 0x05: tagValues.Add("      Bit6-1: '05' - Enciphered PIN Verification Performed by ICC and Signature (Paper)"); break;
                                case 0x1E: tagValues.Add("      Bit6-1: '1E' - Signature (Paper)"); break;
                                case 0x1F: tagValues.Add("      Bit6-1: '1F' - No CVM Required"); break;
                                // An unknown code is shown through B2Utilities.HexArrayToString on
                                // a one-byte array holding the masked code.
                                default: tagValues.Add("      Bit6-1: " + B2Utilities.HexArrayToString(new byte[]{((byte)(cvmBytes[0] & 0x3F))}, 0, 1) + " - Error, Unknown Value"); break;
                            }
                            // Byte 2 is the condition code. Values from 0x0A upward reach the
                            // default line.
                            switch (cvmBytes[1])
                            {
                                case 0x00: tagValues.Add("Byte2 '00': Always"); break;
                                case 0x01: tagValues.Add("Byte2 '01' - If Cash or Cashback"); break;
                                case 0x02: tagValues.Add("Byte2 '02' - If Not Cash or Cashback"); break;
                                case 0x03: tagValues.Add("Byte2 '03' - If Terminal Supports CVM"); break;
                                case 0x04: tagValues.Add("Byte2 '04' - RFU"); break;
                                case 0x05: tagValues.Add("Byte2 '05' - RFU"); break;
                                case 0x06: tagValues.Add("Byte2 '06' - If transaction is in the Application Currency and is under 'x' value"); break;
                                case 0x07: tagValues.Add("Byte2 '07' - If transaction is in the Application Currency and is over 'x' value"); break;
                                case 0x08: tagValues.Add("Byte2 '08' - If transaction is in the Application Currency and is under 'y' value"); break;
                                case 0x09: tagValues.Add("Byte2 '09' - If transaction is in the Application Currency and is over 'y' value"); break;
                                // Here the byte is appended as a decimal number, so 0x0A prints as
                                // 10.
                                default: tagValues.Add("Byte2 " + cvmBytes[1] + " - Error, Unknown Value"); break;
                            }
                            // Byte 3 is the result code. Values above 2 are reported as unknown,
                            // also in decimal.
                            switch (cvmBytes[2])
                            {
                                case 0x00: tagValues.Add("Byte3 '00' - Unknown (e.g. for Signature)"); break;
                                case 0x01: tagValues.Add("Byte3 '01' - Failed (e.g. for Offline PIN)"); break;
                                case 0x02: tagValues.Add("Byte3 '02' - Successful (e.g. for Offline PIN)"); break;
                                default: tagValues.Add("Byte3 " + cvmBytes[2] + " - Error, Unknown Value"); break;
                            }
                            break;
                        }
                    // ISSUER SCRIPT RESULTS
                    case Element.t9F5B_ISSUER_SCRIPT_RESULTS:
                        {
                            // Works on the characters of the hex text rather than on bytes: the
                            // first character is the result nibble and the second the sequence
                            // nibble. Example: "2000112233" gives Processing successful, Sequence
                            // number not specified, and script identifier 00112233.
                            if (_tagValue.Length >= 2)
                            {
                                // A first character other than '0', '1' or '2' adds no result
                                // line.
                                if (_tagValue[0] == '0') tagValues.Add("Byte1 Bit8-5 (Script Results): '0' - Not performed");
                                else if (_tagValue[0] == '1') tagValues.Add("Byte1 Bit8-5 (Script Results): '1' - Processing failed");
                                else if (_tagValue[0] == '2') tagValues.Add("Byte1 Bit8-5 (Script Results): '2' - Processing successful");

                                // Only an uppercase 'F' matches the 15-or-higher line. Any other
                                // character, a lowercase 'f' included, is printed as it stands.
                                if (_tagValue[1] == '0') tagValues.Add("Byte1 Bit4-1 (Sequence Number): '0' - Sequence number not specified");
                                else if (_tagValue[1] == 'F') tagValues.Add("Byte1 Bit4-1 (Sequence Number): 'F' - Sequence number 15 or higher");
                                else tagValues.Add("Byte1 Bit4-1 (Sequence Number): " + _tagValue[1]);
                            } 
                            // The substring starts after byte 1, the first two characters of the hex text.
                            tagValues.Add("Byte2-5 (Script Identifier): " + _tagValue.Substring(2));
                            break;
                        }
                    // Other tags add no lines, which gives the empty list.
                    default: break;
                }
                return tagValues;
            }

            /// <summary>
            /// Returns '0' or '1' for the given bit, counted 1 to 8 from the least significant. It
            /// shifts the wanted bit down to position 0, masks it with 0x01 and adds 48, the
            /// character code of '0'. Example: for value 0x40 and bit 7, the shift by 6 gives 1, so
            /// the result is '1'.
            /// </summary>
            private char GetBitValue(byte value, int bit)
            {
                return (char)(((value >> (bit-1)) & 0x01) + 48);
            }
            #endregion
        }
        #endregion

        #region TAG ENUMS


        /// <summary>
        /// Tag id enumeration
        /// </summary>
        public enum Element
        {
            // Operational Tags
            [Description("Txn Outcome")]                   TXN_OUTCOME = 1,
            /// <summary>
            /// The members are the keys used throughout TagsObject. Each member's number is also
            /// what TagItem.ID writes to XML, so renumbering a member changes how stored data reads
            /// back. Operational tags use small numbers counted from 1.
            /// </summary>
            [Description("Txn Status")]                    TXN_STATUS = 2,
            [Description("Txn Class")]                     TXN_CLASS = 3,
            [Description("Txn Type")]                      TXN_TYPE = 4,
            [Description("Authorization Amount")]          AUTHORIZATION_AMOUNT = 5,
            [Description("Cashback Amount")]               CASHBACK_AMOUNT = 6,
            [Description("Tip Amount")]                    TIP_AMOUNT = 7,
            [Description("Original Txn Type")]             ORIGINAL_TXN_TYPE = 8,
            [Description("Original Txn Amount")]           ORIGINAL_TXN_AMOUNT = 9,
            [Description("Card Entry Method")]             CARD_ENTRY_METHOD = 10,
            [Description("Card Brand")]                    CARD_BRAND = 11,
            [Description("Cardholder Language")]           CARDHOLDER_LANGUAGE = 12,
            [Description("Debit Account Type")]            DEBIT_ACCOUNT_TYPE = 13,
            [Description("Fallback")]                      FALLBACK = 14,
            [Description("EMV Data Flag")]                 EMV_DATA_FLAG = 15,

            [Description("PIN Block")]                     PIN_BLOCK = 16,
            [Description("New PIN Block")]				   NEW_PIN_BLOCK = 17,
            [Description("DUPKT Key Serial Number")]       DUKPT_KSN = 18,

            /// <summary>
            /// HOST_RESULT is set to NotSet by ResetTransactionTags and shown through the
            /// HostResult enum by TagItem.ToString.
            /// </summary>
            [Description("Host Result")]                   HOST_RESULT = 19,
            [Description("Host Response Code")]            HOST_RESPONSE_CODE = 20,
            [Description("Host Reversal Type")]            HOST_REVERSAL_TYPE = 21,
            [Description("Host Download Required")]        HOST_DOWNLOAD_REQUIRED = 22,

            /// <summary>
            /// A flag stored as "1" or "0". ResetTransactionTags sets it to "0".
            /// </summary>
            [Description("Signature Required")]            SIGNATURE_REQUIRED = 23,

            [Description("Merchant Display Text")]         MERCHANT_DISPLAY_TEXT = 24,
            [Description("Cardholder Display Text")]       CARDHOLDER_DISPLAY_TEXT = 25,
            [Description("Merchant Receipt Text")]         MERCHANT_RECEIPT_TEXT = 26,
            [Description("Cardholder Receipt Text")]       CARDHOLDER_RECEIPT_TEXT = 27,

            [Description("PINPad Serial Number")]          PINPAD_SERIAL_NUMBER = 28,
            [Description("PINPad Software Version")]       PINPAD_SW_VERSION = 29,

            [Description("Signature Capture File")]        SIGNATURE_CAPTURE_FILE = 30,

            [Description("AVS Zip Code")]                  AVS_ZIPCODE = 31,
            [Description("AVS Address")]                   AVS_ADDRESS = 32,
            [Description("AVS Result Code")]               AVS_RESULT_CODE = 33,

            [Description("CVV Digits")]                    CVV_DIGITS = 34,
            [Description("CVV Presence")]                  CVV_PRESENCE = 35,
            [Description("CVV Result Code")]               CVV_RESULT_CODE = 36,

            [Description("Host Custom Data")]              HOST_CUSTOM = 37,

            [Description("Secure Propmt Entry")]           SECURE_PROMPT_ENTRY = 38,
            [Description("Custom Form Data")]              CUSTOM_FORM_DATA = 39,

            // Advanced Operational Tags
            [Description("Original Txn GUID")]             ORIGINAL_TXN_GUID = 40,
            [Description("Terminal Batch Totals")]         TERMINAL_BATCH_TOTALS = 41,
            [Description("Host Batch Totals")]             HOST_BATCH_TOTALS = 42,
            [Description("EBT Account Type")]              EBT_ACCOUNT_TYPE = 43,
            [Description("EBT Voucher Number")]            EBT_VOUCHER_NUMBER = 44,
            [Description("Commercial Card")]               COMMERCIAL_CARD = 45,
            [Description("Commercial Card Customer Code")] COMMERCIAL_CARD_CUSTOMER_CODE = 46,
            [Description("Commercial Card Tax Amount")]    COMMERCIAL_CARD_TAX_AMOUNT = 47,
            [Description("Txn Token")]                     TXN_TOKEN = 48,
            [Description("Track 1 Data")]                  TRACK1_DATA = 49,
            [Description("Encrypted Card Data")]           ENCRYPTED_CARD_DATA = 50,
            /// <summary>
            /// One of the tags ResetTransactionTags keeps, along with the type, language, amounts,
            /// date and time.
            /// </summary>
            [Description("Invoice Number")]                INVOICE_NUMBER = 51,

            // EMV Merchant Override
            [Description("EMV Merchant Override - Force Decline")]			 EMV_MERCHANT_OVERRIDE_FORCE_DECLINE = 53,
            /// <summary>
            /// The merchant override tags are flags that TagItem.ToString shows as "true" or
            /// "false".
            /// </summary>
            [Description("EMV Merchant Override - Force Online")]            EMV_MERCHANT_OVERRIDE_FORCE_ONLINE = 54,
            [Description("EMV Merchant Override - Blacklist")]               EMV_MERCHANT_OVERRIDE_BLACKLIST = 55,
            [Description("EMV Merchant Override - Exceeds Floorlimit")]       EMV_MERCHANT_OVERRIDE_EXCEEDS_FLOORLIMIT = 56,
            [Description("EMV Merchant Override - Random Selection")]        EMV_MERCHANT_OVERRIDE_RANDOM_SELECTION = 57,

            // EMV tags, the value of each member is the tag itself
            [Description("AID")]							t4F_AID = 0x4F,
            [Description("Application Label")]				t50_APP_LABEL = 0x50,
            [Description("Track 2 Equivalent Data")]		t57_TRACK2_DATA = 0x57,
            [Description("Application PAN")]				t5A_APP_PAN = 0x5A,
            [Description("71 Issuer Script")]				t71_ISSUER_SCRIPT = 0x71,
            [Description("72 Issuer Script")]				t72_ISSUER_SCRIPT = 0x72,
            [Description("Application Interchange Profile")]t82_AIP = 0x82,
            [Description("Dedicated Filename")]             t84_DEDICATED_FILENAME = 0x84,
            [Description("Approval Code")]                  t89_APPROVAL_CODE = 0x89,
            [Description("CA Public Key Index")]            t8F_CA_PUBLIC_KEY_INDEX = 0x8F,
            [Description("Authorization Response Code")]	t8A_AUTH_RESPONSE_CODE = 0x8A,
            [Description("Issuer Authentication Data")]     t91_ISSUER_AUTH_DATA = 0x91,
            [Description("Terminal Verification Result")]	t95_TVR = 0x95,
            [Description("Transaction Date")]               t9A_TRANSACTION_DATE = 0x9A,
            [Description("Transaction Status Indicator")]	t9B_TSI = 0x9B,
            [Description("EMV Transaction Type")]			t9C_EMV_TXN_TYPE = 0x9C,

            /// <summary>
            /// Two-byte tags use the whole two-byte tag as their number, for example 0x5F20 is
            /// 24352, which keeps them apart from the single-byte tags above.
            /// </summary>
            [Description("Cardholder Name")]				t5F20_CARDHOLDER_NAME = 0x5F20,
            [Description("Expiry Date")]					t5F24_EXPIRY_DATE = 0x5F24,
            [Description("Application Effective Date")]     t5F25_APP_EFFECT_DATE = 0x5F25,
            [Description("Issuer Country Code")]            t5F28_ISSUER_COUNTRY_CODE = 0x5F28,
            [Description("Transaction Currency Code")]      t5F2A_CURRENCY_CODE = 0x5F2A,
            [Description("Service Code")]             		t5F30_SERVICE_CODE = 0x5F30,
			[Description("Transaction Currency Exponent")]  t5F36_CURRENCY_EXPONENT = 0x5F36,
			[Description("Application PAN Sequence Number")] t5F34_APP_PAN_SEQ_NUMBER = 0x5F34,

            [Description("Primary Amount")]					t9F02_PRIMARY_AMOUNT = 0x9F02,
            [Description("Secondary Amount")]				t9F03_SECONDARY_AMOUNT = 0x9F03,
            [Description("Terminal AID")]					t9F06_AID_TERMINAL = 0x9F06,
            [Description("Application Usage Control")]     t9F07_APPLICATION_USAGE_CONTROL = 0x9F07,
            [Description("ICC Application Version Number")]t9F08_ICC_APP_VERSION_NUMBER = 0x9F08,
            [Description("ICC Application Version Number")]	t9F09_ICC_APP_VERSION_NUMBER = 0x9F09,
            [Description("Issuer Action Code - Default")]	t9F0D_IAC_DEFAULT = 0x9F0D,
            [Description("Issuer Action Code - Denial")]	t9F0E_IAC_DENIAL = 0x9F0E,
            [Description("Issuer Action Code - Online")]	t9F0F_IAC_ONLINE = 0x9F0F,
            [Description("Issuer Application Data")]        t9F10_ISSUER_APP_DATA = 0x9F10,
            [Description("Issuer Codetable")]               t9F11_ISSUER_CODETABLE = 0x9F11,
            [Description("Application Preferred Name")]     t9F12_APP_PREFERRED_NAME = 0x9F12,
            [Description("Terminal Country Code")]          t9F1A_TERMINAL_COUNTRY_CODE = 0x9F1A,
            [Description("Terminal Risk Management Data")]  t9F1D_TERMINAL_RISK_MGMT_DATA = 0x9F1D,
            [Description("Interface Device Serial Number")]	t9F1E_IFD_SERIAL_NUMBER = 0x9F1E,
			[Description("Transaction Time")]				t9F21_TRANSACTION_TIME = 0x9F21,
			/// <summary>
			/// Setting this tag or t9F27_CRYPTO_INFO_DATA to new text through SetStringValue moves
			/// the old value to the matching 1ST member at the end of this enum.
			/// </summary>
			[Description("Cryptogram")]						t9F26_CRYPTOGRAM = 0x9F26,
            [Description("Cryptogram Information Data")]    t9F27_CRYPTO_INFO_DATA = 0x9F27,
            [Description("EMV Terminal Capabilities")]      t9F33_TERMINAL_CAPABILITIES = 0x9F33,
            [Description("Cardholder Verification Method")] t9F34_CVM = 0x9F34,
            [Description("EMV Terminal Type")]              t9F35_TERMINAL_TYPE = 0x9F35,
            [Description("Application Transaction Counter")]t9F36_ATC = 0x9F36,
            [Description("Unpredictable Number")]			t9F37_UNPREDICTABLE_NUMBER = 0x9F37,
            [Description("POS Entry Mode")]					t9F39_POS_ENTRY_MODE = 0x9F39,
            [Description("Transaction Sequence Counter")]   t9F41_TRANSACTION_SEQUENCE_COUNTER = 0x9F41,
            [Description("Application Currency Code")]      t9F42_APPLICATION_CURRENCY_CODE = 0x9F42,
            /// <summary>
            /// ToExtendedString decodes this tag character by character rather than byte by byte.
            /// </summary>
            [Description("Issuer Script Results")]			t9F5B_ISSUER_SCRIPT_RESULTS = 0x9F5B,
            [Description("Proprietary Data")]
            									t9F66_PROPRIETARY_BRAND_DATA = 0x9F66,
            [Description("Proprietary Data")]
            									t9F6C_PROPRIETARY_BRAND_DATA = 0x9F6C,  
            [Description("Proprietary Data")]
            									t9F6E_PROPRIETARY_BRAND_DATA = 0x9F6E,
            [Description("Proprietary Data")]
            									t9F71_PROPRIETARY_BRAND_DATA = 0x9F71,
            [Description("Proprietary Data")]
            									t9F7C_PROPRIETARY_BRAND_DATA = 0x9F7C,

            /// <summary>
            /// The DF proprietary tags have no case in ToString or ToExtendedString, so they show
            /// their raw text and give an empty extended list.
            /// </summary>
            [Description("Proprietary Tag")]                tDF53_PROPRIETARY_TAG = 0xDF53,
            [Description("Proprietary Tag")]				tDF54_PROPRIETARY_TAG = 0xDF54,
            [Description("Proprietary Tag")]				tDF55_PROPRIETARY_TAG = 0xDF55,
            [Description("Proprietary Tag")]                tDF56_PROPRIETARY_TAG = 0xDF56,
            [Description("Proprietary Tag")]                tDF57_PROPRIETARY_TAG = 0xDF57,
            [Description("Proprietary Tag")]                tDF58_PROPRIETARY_TAG = 0xDF58,
            [Description("Proprietary Tag")]                tDF59_PROPRIETARY_TAG = 0xDF59,

            // Extra tags used for saving 1st result
            [Description("1st Cryptogram")]                 t9F26_1ST_CRYPTOGRAM = 0x9F26 + 0x10000,
            /// <summary>
            /// Both 1ST members add 0x10000 to the tag number. That lifts them above every value up
            /// to 0xFFFF, so they cannot equal any one- or two-byte tag. For example,
            /// t9F26_1ST_CRYPTOGRAM is 106278.
            /// </summary>
            [Description("1st Cryptogram Information Data")]t9F27_1ST_CRYPTO_INFO_DATA = 0x9F27 + 0x10000
        }
        #endregion

    }
}
