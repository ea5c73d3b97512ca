using System.Xml.Serialization;

namespace TELNOVO.PaymentTransactionEngine
{
    /// <summary>
    /// PTxCore Receipt Properties
    /// </summary>
    public class PTxCoreConfigReceipt
    {
        //============================
        #region Global Properties
        //============================

        private string _headerLine1;
        /// <summary>
        /// Receipt header text for line 1
        /// </summary>
        public string HeaderLine1
        {
            get { return _headerLine1; }
            set { _headerLine1 = value; }
        }

        private string _headerLine2;
        /// <summary>
        /// Receipt header text for line 2
        /// </summary>
        public string HeaderLine2
        {
            get { return _headerLine2; }
            set { _headerLine2 = value; }
        }

        private string _headerLine3;
        /// <summary>
        /// Receipt header text for line 3
        /// </summary>
        public string HeaderLine3
        {
            get { return _headerLine3; }
            set { _headerLine3 = value; }
        }

        private string _headerLine4;
        /// <summary>
        /// Receipt header text for line 4
        /// </summary>
        public string HeaderLine4
        {
            get { return _headerLine4; }
            set { _headerLine4 = value; }
        }

        private string _trailerLine1;
        /// <summary>
        /// Receipt trailer text for line 1
        /// </summary>
        public string TrailerLine1
        {
            get { return _trailerLine1; }
            set { _trailerLine1 = value; }
        }

        private string _trailerLine2;
        /// <summary>
        /// Receipt trailer text for line 2
        /// </summary>
        public string TrailerLine2
        {
            get { return _trailerLine2; }
            set { _trailerLine2 = value; }
        }

        private bool _printSignatureLineForEmvNoCvm;
        /// <summary>
        /// Print signature line even when no CVM (cardholder verification method required by EMV spec)
        /// </summary>
        public bool PrintSignatureLineForEmvNoCvm
        {
            get { return _printSignatureLineForEmvNoCvm; }
            set { _printSignatureLineForEmvNoCvm = value; }
        }

        #endregion
        
        //======================
        #region Constructor
        //======================
        
        public PTxCoreConfigReceipt()
        {
            _headerLine1 = "";
            _headerLine2 = "";
            _headerLine3 = "";
            _headerLine4 = "";
            _trailerLine1 = "";
            _trailerLine2 = "";
            // This is true from construction, and SetDefaultValues does not reset it, so it stays
            // at its current value.
            _printSignatureLineForEmvNoCvm = true;
        }

        public override string ToString()
        {
            return "PTxCore Receipt Properties";
        }

        public void SetDefaultValues()
        {
            _headerLine1 = "Header Line 1";
            _headerLine2 = "Header Line 2";
            _headerLine3 = "Header Line 3";
            _headerLine4 = "Header Line 4";
            _trailerLine1 = "Thank You";
            _trailerLine2 = "Have a nice day";
        }

        /// <summary>
        /// Intentionally has no checks, which keeps the section consistent with the other sections'
        /// Validate calls.
        /// </summary>
        public void Validate()
        {
        }

        #endregion
    }
}
