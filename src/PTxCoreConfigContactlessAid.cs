/*
 * Holds one contactless EMV application entry. It has its AID and card class, the contactless,
 * mobile device, CVM-required, offline floor and receipt limits, the application version and TACs,
 * and a mobile device CVM switch. It also has three fields used only for AIDs starting with the
 * prefix that the contactless settings map to Interac. Validate upper-cases the fields it checks
 * in place and throws PTxCoreException at the first bad one. Which rules apply depends on the
 * AID's first ten characters: four listed prefixes skip the version and TAC checks, and the
 * Interac prefix adds checks on its three extra fields.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace TELNOVO.PaymentTransactionEngine
{
	/// <summary>
	/// EMV AID configuration
	/// </summary>
	public class PTxCoreConfigContactlessAid
	{
		private string _aid;
		private string _name;
		private PTxCore.TxnClass _cardType;
		private int _contactlessTransactionLimit;
		/// <summary>
		/// All the limits in this class are stored as given, and Validate applies no range to any
		/// of them.
		/// </summary>
		private int _mobileDeviceContactlessTransactionLimit;
		private int _cvmRequiredLimit;
		private int _offlineFloorLimit;
		private string _appVersion;
		private string _tacDefault;
		private string _tacDenial;
		private string _tacOnline;
		private bool _enableMobileDeviceCvm;
		private int _receiptRequiredLimit;
		/// <summary>
		/// For the Interac prefix, Validate requires a value from 1 to 5 inclusive. The constructor
		/// leaves it at 0, so such an entry fails until this is set.
		/// </summary>
		private int _merchantTypeIndicator;	// Interac
		private string _terminalOptionStatus;	// Interac
		private string _terminalTransactionInformation;	// Interac

		[XmlAttribute("Value")]
		public string AID
		{
			get { return _aid; }
			set { _aid = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public PTxCore.TxnClass CardType
		{
			get { return _cardType; }
			set { _cardType = value; }
		}

		public int ContactlessTransactionLimit
		{
			get { return _contactlessTransactionLimit; }
			set { _contactlessTransactionLimit = value; }
		}

		public int MobileDeviceContactlessTransactionLimit
		{
			get { return _mobileDeviceContactlessTransactionLimit; }
			set { _mobileDeviceContactlessTransactionLimit = value; }
		}

		public int CvmRequiredLimit
		{
			get { return _cvmRequiredLimit; }
			set { _cvmRequiredLimit = value; }
		}

		public int OfflineFloorLimit
		{
			get { return _offlineFloorLimit; }
			set { _offlineFloorLimit = value; }
		}

		public string AppVersion
		{
			get { return _appVersion; }
			set { _appVersion = value; }
		}

		public string TACDefault
		{
			get { return _tacDefault; }
			set { _tacDefault = value; }
		}

		public string TACDenial
		{
			get { return _tacDenial; }
			set { _tacDenial = value; }
		}

		public string TACOnline
		{
			get { return _tacOnline; }
			set { _tacOnline = value; }
		}

		public bool EnableMobileDeviceCvm
		{
			get { return _enableMobileDeviceCvm; }
			set { _enableMobileDeviceCvm = value; }
		}
		
		public int ReceiptRequiredLimit
		{
			get { return _receiptRequiredLimit; }
			set { _receiptRequiredLimit = value; }
		}

		public int MerchantTypeIndicator
		{
			get { return _merchantTypeIndicator; }
			set { _merchantTypeIndicator = value; }
		}

		public string TerminalOptionStatus
		{
			get { return _terminalOptionStatus; }
			set { _terminalOptionStatus = value; }
		}

		public string TerminalTransactionInformation
		{
			get { return _terminalTransactionInformation; }
			set { _terminalTransactionInformation = value; }
		}

		/// <summary>
		/// Every string starts empty rather than null, while the limits start at zero and the
		/// mobile device CVM switch is off.
		/// </summary>
		public PTxCoreConfigContactlessAid()
		{
			_aid = "";
			_name = "";
			_cardType = PTxCore.TxnClass.Credit;
			_appVersion = "";
			_tacDefault = "";
			_tacDenial = "";
			_tacOnline = "";
			_enableMobileDeviceCvm = false;
			_terminalOptionStatus = "";
			_terminalTransactionInformation = "";
		}

		public override string ToString()
		{
			return string.Format("{0} EMV Contactless AID", _aid);
		}

		/// <summary>
		/// Overwrites every field with the default Visa credit contactless AID, as the contact AID
		/// record does.
		/// </summary>
		public void SetDefaultValues()
		{
			_aid = "A0000000031010";
			_name = "Visa Credit";
			_cardType = PTxCore.TxnClass.Credit;
			_contactlessTransactionLimit = 10000;
			_mobileDeviceContactlessTransactionLimit = 10000;
			_cvmRequiredLimit = 5000;
			_offlineFloorLimit = 0;
			_appVersion = "008C";
			_tacDefault = "D84000A800";
			_tacDenial = "0010000000";
			_tacOnline = "D84004F800";
			_enableMobileDeviceCvm = true;
			// The three Interac fields are not touched here and keep whatever values they had,
			// such as the empty strings from the constructor.
			_receiptRequiredLimit = 0;
		}

		// Check the configuration
		public void Validate()
		{
			// Only upper-case hex of at least one character matches, which is why each field is
			// upper-cased before matching.
			System.Text.RegularExpressions.Regex regexHex = new System.Text.RegularExpressions.Regex("^[A-F0-9]+$");

			_aid = AID.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			if (_aid.Length == 0) throw new PTxCoreException("AID is empty for " + ToString());
			// At least ten characters are required, which also guarantees the Substring(0, 10)
			// calls below have enough characters.
			if (_aid.Length < 10) throw new PTxCoreException("AID is too short for " + ToString());
			if (!regexHex.IsMatch(_aid)) throw new PTxCoreException("AID has invalid character(s) for " + ToString());

			// AID now returns the upper-cased value, so these prefix tests are case-insensitive in
			// effect. For any of the four prefixes, AppVersion and the TACs are neither checked
			// nor upper-cased. The default "A0000000031010" starts with the first prefix and so
			// skips them.
			if ((AID.Substring(0, 10) != "A000000003") && (AID.Substring(0, 10) != "A000000098") && 
				(AID.Substring(0, 10) != "A000000152") && (AID.Substring(0, 10) != "A000000324"))
			{
				// Check AppVersion
				_appVersion = AppVersion.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				// AppVersion must be exactly four hex characters and each TAC exactly ten, as for
				// contact AIDs.
				if (_appVersion.Length != 4) throw new PTxCoreException("AppVersion is incorrect length for " + ToString());
				if (!regexHex.IsMatch(_appVersion)) throw new PTxCoreException("AppVersion has invalid character(s) for " + ToString());

				// Check TAC Default
				_tacDefault = TACDefault.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				if (_tacDefault.Length != 10) throw new PTxCoreException("TACDefault is incorrect length for " + ToString());
				if (!regexHex.IsMatch(_tacDefault)) throw new PTxCoreException("TACDefault has invalid character(s) for " + ToString());

				// Check TAC Denial
				_tacDenial = TACDenial.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				if (_tacDenial.Length != 10) throw new PTxCoreException("TACDenial is incorrect length for " + ToString());
				if (!regexHex.IsMatch(_tacDenial)) throw new PTxCoreException("TACDenial has invalid character(s) for " + ToString());

				// Check TAC Online
				_tacOnline = TACOnline.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				if (_tacOnline.Length != 10) throw new PTxCoreException("TACOnline is incorrect length for " + ToString());
				if (!regexHex.IsMatch(_tacOnline)) throw new PTxCoreException("TACOnline has invalid character(s) for " + ToString());
			}

			// This test runs independently of the one above. An AID with this prefix is not in the
			// exempt list, so it must also pass the AppVersion and TAC checks.
			if (AID.Substring(0, 10) == "A000000277")
			{
				// Check Merchant Type Indicator
				if ((_merchantTypeIndicator < 1) || (_merchantTypeIndicator > 5)) throw new PTxCoreException("Contactless Interac MerchantTypeIndicator contains an invalid value");

				// Check Terminal Option Status
				_terminalOptionStatus = _terminalOptionStatus.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				// The terminal option status must be four hex characters and the terminal
				// transaction information six, so a value such as "E0" fails on length.
				if (_terminalOptionStatus.Length != 4) throw new PTxCoreException("Contactless Interac TerminalOptionStatus field is incorrect length");
				if (!regexHex.IsMatch(_terminalOptionStatus)) throw new PTxCoreException("Contactless Interac TerminalOptionStatus field has invalid character(s)");

				// Check Terminal Transaction Information
				_terminalTransactionInformation = _terminalTransactionInformation.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				if (_terminalTransactionInformation.Length != 6) throw new PTxCoreException("Contactless Interac TerminalTransactionInformation field is incorrect length");
				if (!regexHex.IsMatch(_terminalTransactionInformation)) throw new PTxCoreException("Contactless Interac TerminalTransactionInformation field has invalid character(s)");
			}
		}
		
	}
}
