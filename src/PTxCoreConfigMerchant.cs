using System.Xml.Serialization;

namespace TELNOVO.PaymentTransactionEngine
{
    /// <summary>
    /// PTxCore Merchant Settings
    /// </summary>
    public class PTxCoreConfigMerchant
    {
        //======================
        #region Global Properties
        //======================

        private string _merchantName;
        /// <summary>
        /// Merchant Name (displayed over PINPAD and printed on receipt)
        /// </summary>
        public string MerchantName
        {
            get { return _merchantName; }
            set { _merchantName = value; }
        }

        private PTxCore.Language _language;
        /// <summary>
        /// Language to use for PINPAD prompts
        /// </summary>
        public PTxCore.Language Language
        {
            get { return _language; }
            set { _language = value; }
        }

        private PTxCore.CountryCode _countryCode;
        /// <summary>
        /// Country to use for merchant decisions.
        /// NOTE: for canada processing, select a Canadian merchant table
        /// </summary>
        public PTxCore.CountryCode CountryCode
        {
            get { return _countryCode; }
            set { _countryCode = value; }
        }

        private PTxCore.CurrencyCode _currencyCode;
        /// <summary>
        /// Currency to use for financial transactions
        /// </summary>
        public PTxCore.CurrencyCode CurrencyCode
        {
            get { return _currencyCode; }
            set { _currencyCode = value; }
        }

        private string _merchantCatCode;
        /// <summary>
        /// Merchant Category Code for the Merchant
        /// </summary>
        public string MerchantCatCode
        {
            get { return _merchantCatCode; }
            set { _merchantCatCode = value; }
        }

        #endregion


        //========================
        #region Constructor
        //========================
        
        public PTxCoreConfigMerchant()
        {
            _merchantName = "";
            _language = PTxCore.Language.English;
            _countryCode = PTxCore.CountryCode.Usa840;
            _currencyCode = PTxCore.CurrencyCode.UsaDollar840;
            _merchantCatCode = "";
        }

        public override string ToString()
        {
            return "PTxCore Merchant Settings";
        }

        public void SetDefaultValues()
        {
            MerchantName = "PTxEngine Default Merchant";
            Language = PTxCore.Language.English;
            CountryCode = PTxCore.CountryCode.Usa840;
            CurrencyCode = PTxCore.CurrencyCode.UsaDollar840;
            MerchantCatCode = "";
        }

        /// <summary>
        /// This is the only rule for the merchant. MerchantCatCode may stay empty, and the enum
        /// fields are never range-checked.
        /// </summary>
        public void Validate()
        {
            if (_merchantName == null || _merchantName.Length == 0)
                throw new PTxCoreException("MerchantName is empty");
        }

        #endregion
    }
}
