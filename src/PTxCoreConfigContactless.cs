/*
 * Holds the terminal-wide contactless settings: an enable switch, the terminal and additional
 * terminal capability strings, a Visa dynamic reader limits file name, and the list of contactless
 * AID entries. Validate checks this object and then every AID entry in list order, but returns at
 * once without any check when contactless is disabled. RetrieveAid finds an entry whose AID is a
 * prefix of the requested one. IsCardBrandSupported maps each card brand to fixed AIDs and asks
 * RetrieveAid whether one of them is configured.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;

namespace TELNOVO.PaymentTransactionEngine
{
	/// <summary>
	/// Contactless configuration
	/// </summary>
	public class PTxCoreConfigContactless
	{
		private bool _enableContactless;
		private string _terminalCapabilities;
		private string _addTerminalCapabilities;
		private string _visaDynamicReaderLimitsFileName;
		private List<PTxCoreConfigContactlessAid> _supportedAIDs;

		public bool EnableContactless
		{
			get { return _enableContactless;  }
			set { _enableContactless = value;  }
		}

		public string TerminalCapabilities
		{
			get { return _terminalCapabilities;  }
			set { _terminalCapabilities = value;  }
		}

		public string AddTerminalCapabilities
		{
			get { return _addTerminalCapabilities;  }
			set { _addTerminalCapabilities = value;  }
		}

		public string VisaDynamicReaderLimitsFileName
		{
			get { return _visaDynamicReaderLimitsFileName; }
			set { _visaDynamicReaderLimitsFileName = value; }
		}

		/// <summary>
		/// The converter lets the list expand in a property grid, and XmlElement makes each entry
		/// serialize as a sibling AID element with no wrapping list element.
		/// </summary>
		[TypeConverter(typeof(ExpandableObjectConverter))]
		[XmlElement("AID")]
		public List<PTxCoreConfigContactlessAid> SupportedAIDs
		{
			get { return _supportedAIDs;  }
			set { _supportedAIDs = value;  }
		}


		/// <summary>
		/// The enable switch starts false and the DRL file name null. The AID list starts empty,
		/// which Validate rejects once contactless is enabled.
		/// </summary>
		public PTxCoreConfigContactless()
		{
			_terminalCapabilities = "";
			_addTerminalCapabilities = "";
			_supportedAIDs = new List<PTxCoreConfigContactlessAid>();
		}

		public override string ToString()
		{
			return "PTxCore Contactless Properties";
		}

		/// <summary>
		/// Appends a default AID rather than replacing the list, so calling this twice leaves two
		/// identical entries.
		/// </summary>
		public void SetDefaultValues()
		{
			_enableContactless = true;
			_terminalCapabilities = "E028C8";
			_addTerminalCapabilities = "F000F0F001";

			PTxCoreConfigContactlessAid aid = new PTxCoreConfigContactlessAid();
			aid.SetDefaultValues();
			_supportedAIDs.Add(aid);
		}

		// Check the PTxCore configuration
		public void Validate()
		{
			System.Text.RegularExpressions.Regex regexHex = new System.Text.RegularExpressions.Regex("^[A-F0-9]+$");

			if (!_enableContactless)
				return;

			// Check TerminalCapabilities
			_terminalCapabilities = _terminalCapabilities.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			// The capabilities must be exactly six hex characters, such as "E028C8"; the
			// additional capabilities below need ten.
			if (_terminalCapabilities.Length != 6) throw new PTxCoreException("Contactless TerminalCapabilities field is incorrect length");
			if (!regexHex.IsMatch(_terminalCapabilities)) throw new PTxCoreException("Contactless TerminalCapabilities field has invalid character(s)");

			// Check AddTerminalCapabilities
			_addTerminalCapabilities = _addTerminalCapabilities.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			if (_addTerminalCapabilities.Length != 10) throw new PTxCoreException("Contactless AddTerminalCapabilities field is incorrect length");
			if (!regexHex.IsMatch(_addTerminalCapabilities)) throw new PTxCoreException("Contactless AddTerminalCapabilities field has invalid character(s)");

			// Check AIDs
			if (_supportedAIDs.Count == 0) throw new PTxCoreException("No EMV AIDs are defined");
			// Each entry validates itself and may upper-case its own fields, and the first failing
			// entry's exception ends the loop.
			foreach (PTxCoreConfigContactlessAid aid in _supportedAIDs)
				aid.Validate();
		}

		/// <summary>
		/// Retrieve the contactless EMV AID configuration
		/// </summary>
		/// <param name="aid">AID</param>
		/// <returns>EMV AID configuration. Null if not found.</returns>
		public PTxCoreConfigContactlessAid RetrieveAid(string aid)
		{
			// A request of ten characters or fewer returns null without searching. Otherwise an
			// entry matches when its AID equals the same-length start of the request. A stored
			// "A0000000031010" matches a request of "A0000000031010" or "A0000000031010FF", while
			// a stored AID longer than the request matches only on full equality. The comparison
			// is case-sensitive, and the first match in list order wins.
			if ((aid != null) && (aid.Length > 10))
				return (_supportedAIDs.Find(x => x.AID == aid.Substring(0, Math.Min(aid.Length, x.AID.Length))));

			return (null);
		}

		/// <summary>
		/// Determine if a card brand is supported by the merchant
		/// </summary>
		/// <param name="cardBrand">Card brand</param>
		/// <returns>True if the merchant supports the card brand</returns>
		public bool IsCardBrandSupported(PTxCore.CardBrand cardBrand)
		{
			// Visa and Visa debit share one AID. Discover counts as supported if either of its two
			// AIDs is configured, and any brand not listed is reported as unsupported.
			switch (cardBrand)
			{
				case PTxCore.CardBrand.Visa:
				case PTxCore.CardBrand.VisaDebit:
					return (RetrieveAid("A0000000031010") != null);

				case PTxCore.CardBrand.MasterCard:
					return (RetrieveAid("A0000000041010") != null);

				case PTxCore.CardBrand.MasterCardMaestro:
					return (RetrieveAid("A0000000043060") != null);

				case PTxCore.CardBrand.Amex:
					return (RetrieveAid("A00000002501") != null);

				case PTxCore.CardBrand.Interac:
					return (RetrieveAid("A0000002771010") != null);

				case PTxCore.CardBrand.Discover:
					return ((RetrieveAid("A0000001523010") != null) || (RetrieveAid("A0000003241010") != null));

				default:
					return (false);
			}
		}
	}
}
