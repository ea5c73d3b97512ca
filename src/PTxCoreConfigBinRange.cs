/*
 * Holds one card BIN range entry: a name, a brand and card class, the Low and High bounds, the
 * allowed PAN length span and a set of per-range check switches, all exposed as read/write
 * properties. The constructor turns the expiry-date and Mod 10 checks on and the service code, AVS
 * and CVV checks off. The brand, both PAN lengths and the signature CVM override are left at zero
 * or the enum default.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace TELNOVO.PaymentTransactionEngine
{
	/// <summary>
	/// Card Bin Range configuration
	/// </summary>
	public class PTxCoreConfigBinRange
	{
		private string _name;
		private PTxCore.CardBrand _cardBrand;
		private PTxCore.TxnClass _cardType;
		/// <summary>
		/// Both bounds are kept as strings, and nothing in this class fixes their format, their
		/// length or their order relative to each other.
		/// </summary>
		private string _low;
		private string _high;
		/// <summary>
		/// Neither PAN length is set by the constructor, so both start at zero until configured.
		/// </summary>
		private int _minPANLength;
		private int _maxPANLength;
		private bool _enableExpiryDateCheck;
		private bool _enableServiceCodeCheck;
		private bool _enableMod10Check;
		private bool _enableAVSCheck;
		private bool _enableCVVCheck;
		private int _overrideSignatureCvmLimit;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public PTxCore.CardBrand CardBrand
		{
			get { return _cardBrand; }
			set { _cardBrand = value; }
		}

		public PTxCore.TxnClass CardType
		{
			get { return _cardType; }
			set { _cardType = value; }
		}

		public string Low
		{
			get { return _low; }
			set { _low = value; }
		}

		public string High
		{
			get { return _high; }
			set { _high = value; }
		}

		public int MinPANLength
		{
			get { return _minPANLength; }
			set { _minPANLength = value; }
		}

		public int MaxPANLength
		{
			get { return _maxPANLength; }
			set { _maxPANLength = value; }
		}

		public bool EnableExpiryDateCheck
		{
			get { return _enableExpiryDateCheck; }
			set { _enableExpiryDateCheck = value; }
		}

		public bool EnableServiceCodeCheck
		{
			get { return _enableServiceCodeCheck; }
			set { _enableServiceCodeCheck = value; }
		}

		public bool EnableMod10Check
		{
			get { return _enableMod10Check; }
			set { _enableMod10Check = value; }
		}

		public bool EnableAVSCheck
		{
			get { return _enableAVSCheck; }
			set { _enableAVSCheck = value; }
		}

		public bool EnableCVVCheck
		{
			get { return _enableCVVCheck; }
			set { _enableCVVCheck = value; }
		}

		public int OverrideSignatureCvmLimit
		{
			get { return _overrideSignatureCvmLimit; }
			set { _overrideSignatureCvmLimit = value; }
		}

		public PTxCoreConfigBinRange()
		{
			_name = "";
			_cardType = PTxCore.TxnClass.Credit;
			_low = "";
			_high = "";
			_enableExpiryDateCheck = true;
			_enableServiceCodeCheck = false;
			_enableMod10Check = true;
			_enableAVSCheck = false;
			_enableCVVCheck = false;
			_overrideSignatureCvmLimit = 0;
		}

		public override string ToString()
		{
			// Formatted with the invariant culture, so the text does not vary with the thread's
			// culture.
			return string.Format(CultureInfo.InvariantCulture, "{0} BIN Range", _name);
		}

		public void Validate()
		{
		}
	}
}
