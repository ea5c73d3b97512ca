/*
 * Holds one contact EMV application entry, keyed by its AID, with its card class, terminal action
 * codes, limits and default data object lists, in a form the XML serializer can read and write
 * through the public properties. A fresh instance has every string empty, and Validate rejects an
 * empty AID, so a caller fills the properties or calls SetDefaultValues before validating.
 * Validate both checks and normalises. It upper-cases each hex field in place and throws
 * PTxCoreException naming the entry at the first bad field. It checks AID, AppVersion, the three
 * TACs, then the optional TDOL and DDOL, in that order.
 */
using System;
using System.Xml.Serialization;

namespace TELNOVO.PaymentTransactionEngine
{
	/// <summary>
	/// EMV AID configuration
	/// </summary>
	public class PTxCoreConfigAid
	{
		private string _aid;
		private string _name;
		private PTxCore.TxnClass _cardType;
		private bool _enablePartialSelection;
		private bool _enableFallback;
		private bool _enablePANExpiryValidation;
		private string _appVersion;
		/// <summary>
		/// The target percentages, threshold, floor limit and signature CVM override are stored as
		/// given, and Validate applies no range to them.
		/// </summary>
		private int _targetPercentage;
		private int _maxTargetPercentage;
		private int _threshold;
		private int _floorLimit;
		private string _tacDefault;
		private string _tacDenial;
		private string _tacOnline;
		private string _defaultTDOL;
		private string _defaultDDOL;
		private int _overrideSignatureCvmLimit;

		/// <summary>
		/// Serialized as an attribute named Value on the entry's element rather than as a child
		/// element.
		/// </summary>
		[XmlAttribute("Value")]
		public string AID
		{
			get { return _aid;  }
			set { _aid = value;  }
		}

		public string Name
		{
			get { return _name;  }
			set { _name = value;  }
		}

		public PTxCore.TxnClass CardType
		{
			get { return _cardType; }
			set { _cardType = value; }
		}
	
		public bool EnablePartialSelection
		{
			get { return _enablePartialSelection; }
			set { _enablePartialSelection = value; }
		}

		public bool EnableFallback
		{
			get { return _enableFallback; }
			set { _enableFallback = value; }
		}

		public bool EnablePanExpiryValidation
		{
			get { return _enablePANExpiryValidation; }
			set { _enablePANExpiryValidation = value; }
		}

		public string AppVersion
		{
			get { return _appVersion;  }
			set { _appVersion = value;  }
		}

		public int TargetPercentage
		{
			get { return _targetPercentage;  }
			set { _targetPercentage = value;  }
		}

		public int MaxTargetPercentage
		{
			get { return _maxTargetPercentage; }
			set { _maxTargetPercentage = value; }
		}

		public int Threshold
		{
			get { return _threshold;  }
			set { _threshold = value;  }
		}

		public int FloorLimit
		{
			get { return _floorLimit;  }
			set { _floorLimit = value;  }
		}

		public string TACDefault
		{
			get { return _tacDefault;  }
			set { _tacDefault = value;  }
		}

		public string TACDenial
		{
			get { return _tacDenial;  }
			set { _tacDenial = value;  }
		}

		public string TACOnline
		{
			get { return _tacOnline;  }
			set { _tacOnline = value;  }
		}

		public string DefaultTDOL
		{
			get { return _defaultTDOL;  }
			set { _defaultTDOL = value;  }
		}

		public string DefaultDDOL
		{
			get { return _defaultDDOL;  }
			set { _defaultDDOL = value;  }
		}

		public int OverrideSignatureCvmLimit
		{
			get { return _overrideSignatureCvmLimit; }
			set { _overrideSignatureCvmLimit = value; }
		}

		/// <summary>
		/// Only the string fields and the card class are set here, so no string starts null; the
		/// bool flags stay false and the numeric limits zero.
		/// </summary>
		public PTxCoreConfigAid()
		{
			_aid = "";
			_name = "";
			_cardType = PTxCore.TxnClass.Credit;
			_appVersion = "";
			_tacDefault = "";
			_tacDenial = "";
			_tacOnline = "";
			_defaultTDOL = "";
			_defaultDDOL = "";
			_overrideSignatureCvmLimit = 0;
		}

		public override string ToString()
		{
			// Used in every Validate error message; since Validate upper-cases _aid first, the
			// messages show the upper-cased AID.
			return string.Format("{0} EMV AID", _aid);
		}

		/// <summary>
		/// Fills a complete entry for the Visa credit AID, and these values pass Validate: the AID
		/// has 14 hex characters, AppVersion has 4 and each TAC has 10.
		/// </summary>
		public void SetDefaultValues()
		{
			_aid = "A0000000031010";
			_name = "Visa Credit";
			_cardType = PTxCore.TxnClass.Credit;
			_enablePartialSelection = true;
			_enableFallback = true;
			_enablePANExpiryValidation = false;
			_appVersion = "008C";
			_maxTargetPercentage = 0;
			_targetPercentage = 0;
			_threshold = 0;
			_floorLimit = 500;
			_tacDefault = "D84000A800";
			_tacDenial = "0010000000";
			_tacOnline = "D84004F800";
			_defaultTDOL = "9F020695055F2A029A039C019F3704";
			_defaultDDOL = "9F3704";
			_overrideSignatureCvmLimit = 0;
		}


		// Check the PTxCore configuration
		public void Validate()
		{
			// The pattern allows only upper-case hex and needs at least one character, so each
			// field is upper-cased before it is matched; "a0" would fail without that step.
			System.Text.RegularExpressions.Regex regexHex = new System.Text.RegularExpressions.Regex("^[A-F0-9]+$");

			// Check AID
			_aid = AID.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			// The empty check runs first so an empty AID gets its own message rather than the
			// too-short one. Any length of 10 or more hex characters is accepted, such as 14 for
			// "A0000000031010".
			if (_aid.Length == 0) throw new PTxCoreException("AID is empty for " + ToString());
			if (_aid.Length < 10) throw new PTxCoreException("AID is too short for " + ToString());
			if (! regexHex.IsMatch(_aid)) throw new PTxCoreException("AID has invalid character(s) for " + ToString());

			// Check AppVersion
			_appVersion = AppVersion.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			// AppVersion must be exactly four hex characters, such as "008C"; "8C" fails on length
			// before the character check runs.
			if (_appVersion.Length != 4) throw new PTxCoreException("AppVersion is incorrect length for " + ToString());
			if (! regexHex.IsMatch(_appVersion)) throw new PTxCoreException("AppVersion has invalid character(s) for " + ToString());

			// Check TAC Default
			_tacDefault = TACDefault.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			// Each TAC must be exactly ten hex characters, and the same rule repeats for Denial
			// and Online below.
			if (_tacDefault.Length != 10) throw new PTxCoreException("TACDefault is incorrect length for " + ToString());
			if (! regexHex.IsMatch(_tacDefault)) throw new PTxCoreException("TACDefault has invalid character(s) for " + ToString());

			// Check TAC Denial
			_tacDenial = TACDenial.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			if (_tacDenial.Length != 10) throw new PTxCoreException("TACDenial is incorrect length for " + ToString());
			if (! regexHex.IsMatch(_tacDenial)) throw new PTxCoreException("TACDenial has invalid character(s) for " + ToString());

			// Check TAC Online
			_tacOnline = TACOnline.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			if (_tacOnline.Length != 10) throw new PTxCoreException("TACOnline is incorrect length for " + ToString());
			if (! regexHex.IsMatch(_tacOnline)) throw new PTxCoreException("TACOnline has invalid character(s) for " + ToString());

			// Check Default TDOL
			if (_defaultTDOL.Length > 0)
			{
				// An empty TDOL is allowed and skips both normalising and checking; a non-empty
				// one only has to be hex, with no length rule.
				_defaultTDOL = _defaultTDOL.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				if (! regexHex.IsMatch(_defaultTDOL)) throw new PTxCoreException("DefaultTDOL has invalid character(s) for " + ToString());
			}

			// Check Default DDOL
			if (_defaultDDOL.Length > 0)
			{
				// The DDOL follows the same rule as the TDOL; the default "9F3704" passes.
				_defaultDDOL = _defaultDDOL.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				if (! regexHex.IsMatch(_defaultDDOL)) throw new PTxCoreException("DefaultDDOL has invalid character(s) for " + ToString());
			}
		}
	}
}
