using System.Xml.Serialization;

namespace TELNOVO.PaymentTransactionEngine
{
	/// <summary>
	/// PTxCore Terminal Settings
	/// </summary>
	public class PTxCoreConfigTerminal
	{
        //======================
        #region Global Properties
        //======================

        private string _name;
        /// <summary>
        /// Merchant's name for this Terminal (Lane Name)
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        
        private int _cardEntryTimeout;
        /// <summary>
        /// Seconds transaction will wait for card entry
        /// </summary>
        public int CardEntryTimeout
        {
            get { return _cardEntryTimeout; }
            set { _cardEntryTimeout = value; }
        }

        private int _pinEntryTimeout;
        /// <summary>
        /// Seconds transaction will wait for PIN digit entry
        /// </summary>
        public int PinEntryTimeout
        {
            get { return _pinEntryTimeout; }
            set { _pinEntryTimeout = value; }
        }
        
		private int _standardEntryTimeout;
		/// <summary>
		/// Seconds transaction will wait for a transaction prompt to fully complete
		/// </summary>
		public int StandardEntryTimeout
		{
			get	{ return _standardEntryTimeout;  }
			set	{ _standardEntryTimeout = value; }
		}

        private string _binTableFileName;
        /// <summary>
        /// Bin Table file name. File name only (no path) is copied from the "CardTable"
        /// sub-directory in PTxCore app home directory
        /// </summary>
        public string BinTableFileName
        {
            get { return _binTableFileName; }
            set { _binTableFileName = value; }
        }

        private PTxCore.KeyManagement _keyManagement;
        /// <summary>
        /// Key management and encryption used by credit card readers (PINPad and internal non-EMV CardReaders)
        /// </summary>
        public PTxCore.KeyManagement KeyManagement
        {
            get { return _keyManagement; }
            set { _keyManagement = value; }
        }

        private PTxCore.E2EEMode _e2eeMode;
        /// <summary>
        /// Manual entry and mag stripe read E2EE Mode
        /// </summary>
        public PTxCore.E2EEMode E2EEMode
        {
            get { return _e2eeMode; }
            set { _e2eeMode = value; }
        }

        private bool _enableTipPrompt;
        /// <summary>
        /// Enable tip prompt and inclusion of tip amount in total amount
        /// </summary>
        public bool EnableTipPrompt
        {
            get { return _enableTipPrompt; }
            set { _enableTipPrompt = value; }
        }

		private bool _enableDebitCashback;
		/// <summary>
		/// Enable DEBIT cashback prompt
		/// </summary>
		public bool EnableDebitCashback
		{
			get { return _enableDebitCashback; }
			set { _enableDebitCashback = value; }
		}

		private bool _enableCreditCashback;
		/// <summary>
		/// Enable CREDIT cashback prompt
		/// </summary>
		public bool EnableCreditCashback
		{
			get { return _enableCreditCashback; }
			set { _enableCreditCashback = value; }
		}

		private bool _enableAVSCheck;
		/// <summary>
		/// Enable AVS verification (address and zip code) for manually entered transactions. (off by default)
		/// </summary>
		public bool EnableAVSCheck
		{
			get { return _enableAVSCheck; }
			set { _enableAVSCheck = value; }
		}

		private bool _enableCVVCheck;
		/// <summary>
		/// Require Card Verification Value for manually entered cards, unless
		/// the value is forcibly bypassed via the 'FORCE' operation.
		/// (Expiry date included, front or back of card)
		/// Order of precedence for CVV: EnableCVVCheck property is checked first,
		/// and then any request for 'FORCE' would override the setting for the TypeOfSale
		/// </summary>
		public bool EnableCVVCheck
		{
			get { return _enableCVVCheck; }
			set { _enableCVVCheck = value; }
		}

        private bool _enablePinBypass;
        /// <summary>
        /// Enable Bypass of PIN entry for debit cards
        /// </summary>
        public bool EnablePinBypass
        {
            get { return _enablePinBypass; }
            set { _enablePinBypass = value; }
        }

		private bool _enableBranchTerminal;
		/// <summary>
		/// Enable Branch Terminal to specify payments without connecting to the back-end host.
		/// This is particularly useful when the authorization operation (CREDIT/AUTHORIZATION_ONLY) does
		/// not operate with national payment network, such as for a restaurant located in a venue such as a
		/// sports stadium.
		/// </summary>
		public bool EnableBranchTerminal
		{
			get { return _enableBranchTerminal; }
			set { _enableBranchTerminal = value; }
		}

        #endregion


        //========================
        #region Constructor
        //========================
        
		public PTxCoreConfigTerminal()
		{
			_name = "";
			_binTableFileName = "";
            // The constructor uses DUKPT, but SetDefaultValues switches this to None, so the
            // result depends on whether defaults are applied.
            _keyManagement = PTxCore.KeyManagement.DUKPT;
            _e2eeMode = PTxCore.E2EEMode.NotEnabled;
			_enableTipPrompt = false;
			_enableDebitCashback = false;
			_enableCreditCashback = false;
			_enableAVSCheck = false;
			_enableCVVCheck = false;
            _enablePinBypass = true;
			_enableBranchTerminal = false;
		}

		public override string ToString()
		{
			return "PTxCore Terminal Settings";
		}

		/// <summary>
		/// EnablePinBypass is not touched here and keeps its constructor value of true.
		/// </summary>
		public void SetDefaultValues()
		{
			Name = "Lane01";
			CardEntryTimeout = 60;
			PinEntryTimeout = 60;
			StandardEntryTimeout = 60;
			BinTableFileName = "";
            KeyManagement = PTxCore.KeyManagement.None;
            E2EEMode = PTxCore.E2EEMode.NotEnabled;
			EnableTipPrompt = false;
			EnableDebitCashback = false;
			EnableCreditCashback = false;
			EnableAVSCheck = false;
			EnableCVVCheck = false;
			EnableBranchTerminal = false;
		}

		public void Validate()
		{
			if (Name == null || Name.Length == 0)
                throw new PTxCoreException("Terminal Name is empty");

			// Each timeout must be nonzero and below 120 seconds, so 1 to 119 passes while 120
			// fails. Negative values are not rejected by these checks.
			if (_cardEntryTimeout == 0)
				throw new PTxCoreException("CardEntryTimeout has an invalid value");
			if (_cardEntryTimeout >= PTxCoreProperties.SystemTimeout)
				throw new PTxCoreException("CardEntryTimeout must be less than " + PTxCoreProperties.SystemTimeout + " (seconds)");

			if (_standardEntryTimeout == 0)
				throw new PTxCoreException("StandardEntryTimeout has an invalid value");
			if (_standardEntryTimeout >= PTxCoreProperties.SystemTimeout)
				throw new PTxCoreException("StandardEntryTimeout must be less than " + PTxCoreProperties.SystemTimeout + " (seconds)");

			if (_pinEntryTimeout == 0)
				throw new PTxCoreException("PinEntryTimeout has an invalid value");
			if (_pinEntryTimeout >= PTxCoreProperties.SystemTimeout)
				throw new PTxCoreException("PinEntryTimeout must be less than " + PTxCoreProperties.SystemTimeout + " (seconds)");

			// Tip prompting cannot be combined with either kind of cashback, but debit and credit
			// cashback may both be enabled together.
			if (_enableTipPrompt && _enableDebitCashback)
				throw new PTxCoreException("Tip Prompting and Debit Cashback Entry can not be enabled at the same time");
			if (_enableTipPrompt && _enableCreditCashback)
				throw new PTxCoreException("Tip Prompting and Credit Cashback Entry can not be enabled at the same time");
		}

		#endregion
    }
}
