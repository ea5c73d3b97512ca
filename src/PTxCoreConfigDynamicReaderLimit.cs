/*
 * Holds one Visa dynamic reader limit entry keyed by AID and PID, with three check switches and
 * the contactless, CVM-required and offline floor limits. Validate upper-cases the AID and PID in
 * place and throws PTxCoreException at the first bad one. The switches and limits are never
 * checked.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace TELNOVO.PaymentTransactionEngine
{
	/// <summary>
	/// Visa DRL (Dynamic Reader Limits) configuration
	/// </summary>
	public class PTxCoreConfigDynamicReaderLimit
	{
		private string _aid;
		private string _pid;
		private bool _enableStatusCheck;
		private bool _enableZeroAmountAllowed;
		private bool _enableAmountAuthorizedOfZeroCheck;
		private int _contactlessTransactionLimit;
		private int _cvmRequiredLimit;
		private int _offlineFloorLimit;

		[XmlAttribute("Value")]
		public string AID
		{
			get { return _aid; }
			set { _aid = value; }
		}

		public string PID
		{
			get { return _pid; }
			set { _pid = value; }
		}

		public bool EnableStatusCheck
		{
			get { return _enableStatusCheck; }
			set { _enableStatusCheck = value; }
		}

		public bool EnableZeroAmountAllowed
		{
			get { return _enableZeroAmountAllowed; }
			set { _enableZeroAmountAllowed = value; }
		}

		public bool EnableAmountAuthorizedOfZeroCheck
		{
			get { return _enableAmountAuthorizedOfZeroCheck; }
			set { _enableAmountAuthorizedOfZeroCheck = value; }
		}

		public int ContactlessTransactionLimit
		{
			get { return _contactlessTransactionLimit; }
			set { _contactlessTransactionLimit = value; }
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

		/// <summary>
		/// Only the two strings are set, so the switches start false and the limits at zero.
		/// </summary>
		public PTxCoreConfigDynamicReaderLimit()
		{
			_aid = "";
			_pid = "";
		}

		public override string ToString()
		{
			return string.Format("{0} EMV Contactless DRL", _aid);
		}

		/// <summary>
		/// The default AID is exactly ten characters, the shortest that Validate accepts. The
		/// limits are left as they were, which is zero after the constructor.
		/// </summary>
		public void SetDefaultValues()
		{
			_aid = "A000000003";
			_pid = "01";
			_enableStatusCheck = false;
			_enableZeroAmountAllowed = true;
			_enableAmountAuthorizedOfZeroCheck = true;
		}

		// Check the configuration
		public void Validate()
		{
			System.Text.RegularExpressions.Regex regexHex = new System.Text.RegularExpressions.Regex("^[A-F0-9]+$");

			// Check AID
			_aid = _aid.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			if (_aid.Length == 0) throw new PTxCoreException("AID is empty for " + ToString());
			// Any hex AID of ten or more characters passes, so a bare ten-character prefix such as
			// the default is valid.
			if (_aid.Length < 10) throw new PTxCoreException("AID is too short for " + ToString());
			if (!regexHex.IsMatch(_aid)) throw new PTxCoreException("AID has invalid character(s) for " + ToString());

			// Check PID
			_pid = _pid.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			// The PID must be one to sixteen hex characters: "01" passes, and a
			// seventeen-character value fails on length.
			if (_pid.Length == 0) throw new PTxCoreException("PID is empty for " + ToString());
			if (_pid.Length > 16) throw new PTxCoreException("PID is too long for " + ToString());
			if (!regexHex.IsMatch(_pid)) throw new PTxCoreException("PID has invalid character(s) for " + ToString());
		}
	}
}
