/*
 * Holds one certificate authority public key entry: RID, key index, modulus, exponent, hash and an
 * optional expiry date, all kept as strings. Every field starts empty. Validate upper-cases the
 * fields it checks in place, then throws PTxCoreException at the first one that breaks its rule,
 * checking RID, modulus, exponent, hash and expiry date in that order.
 */
using System;
using System.Globalization;

namespace TELNOVO.PaymentTransactionEngine
{
	/// <summary>
	/// EMV Certificate Authority Key configuration
	/// </summary>
	public class PTxCoreConfigCaKey
	{
		private string _rid;
		/// <summary>
		/// Index is neither checked nor normalised by Validate, so it appears in ToString exactly
		/// as set.
		/// </summary>
		private string _index;
		private string _modulus;
		private string _exponent;
		private string _hash;
		private string _expiryDate;		// yyyymmdd

		public string RID
		{
			get { return _rid;  }
			set { _rid = value;  }
		}

		public string Index
		{
			get { return _index;  }
			set { _index = value;  }
		}

		public string Modulus
		{
			get { return _modulus;  }
			set { _modulus = value;  }
		}

		public string Exponent
		{
			get { return _exponent;  }
			set { _exponent = value;  }
		}

		public string Hash
		{
			get { return _hash;  }
			set { _hash = value;  }
		}

		public string ExpiryDate
		{
			get { return _expiryDate;  }
			set { _expiryDate = value;  }
		}

		public PTxCoreConfigCaKey()
		{
			_rid = "";
			_index = "";
			_modulus = "";
			_exponent = "";
			_hash = "";
			_expiryDate = "";
		}

		public override string ToString()
		{
			// Joins RID and index with a dot: RID "A000000003" with index "01" gives
			// "A000000003.01 Certificate Authority Key".
			return string.Format(CultureInfo.InvariantCulture, "{0}.{1} Certificate Authority Key", _rid, _index);

		}

		public void Validate()
		{
			System.Text.RegularExpressions.Regex regexHex = new System.Text.RegularExpressions.Regex("^[A-F0-9]+$");
			System.Text.RegularExpressions.Regex regexNumeric = new System.Text.RegularExpressions.Regex("^[0-9]+$");

			// Check RID
			_rid = _rid.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			// The RID must be exactly ten hex characters, so a value of 9 or 11 characters fails
			// here.
			if (_rid.Length != 10) throw new PTxCoreException("RID is incorrect length for " + ToString());
			if (! regexHex.IsMatch(_rid)) throw new PTxCoreException("RID has invalid character(s) for " + ToString());

			// Check Modulus
			_modulus = _modulus.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			// Modulus, exponent and hash must each be non-empty hex, and no length rule is applied
			// to any of them.
			if (_modulus.Length == 0) throw new PTxCoreException("Modulus is empty for " + ToString());
			if (! regexHex.IsMatch(_modulus)) throw new PTxCoreException("Modulus has invalid character(s) for " + ToString());

			// Check Exponent
			_exponent = _exponent.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			if (_exponent.Length == 0) throw new PTxCoreException("Exponent is empty for " + ToString());
			if (! regexHex.IsMatch(_exponent)) throw new PTxCoreException("Exponent has invalid character(s) for " + ToString());

			// Check Hash
			_hash = _hash.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			if (_hash.Length == 0) throw new PTxCoreException("Hash is empty for " + ToString());
			if (! regexHex.IsMatch(_hash)) throw new PTxCoreException("Hash has invalid character(s) for " + ToString());

			// Check Expiry Date
			_expiryDate = _expiryDate.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
			// An empty expiry date is allowed. A non-empty one must be exactly eight digits in the
			// yyyymmdd layout, but only the length and the digits are checked, not the month or
			// day values.
			if (_expiryDate.Length > 0)
			{
				if (_expiryDate.Length != 8) throw new PTxCoreException("ExpiryDate is incorrect length for " + ToString());
				if (! regexNumeric.IsMatch(_expiryDate)) throw new PTxCoreException("ExpiryDate has invalid character(s) for " + ToString());
			}
		}
	}
}
