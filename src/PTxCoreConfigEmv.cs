using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace TELNOVO.PaymentTransactionEngine
{
    /// <summary>
    /// PTxCore EMV Properties
    /// </summary>
    public class PTxCoreConfigEmv
    {
        //============================================================
        #region Global EMV Properties
        //============================================================

        private bool _enableEMV;
        /// <summary>
        /// EMV enabled ?
        /// </summary>
        public bool EnableEMV
        {
            get { return _enableEMV; }
            set { _enableEMV = value; }
        }

        private string _terminalCapabilities;
        /// <summary>
        /// Terminal Capabilities field (9F33) (6 HEX digits)
        /// </summary>
        public string TerminalCapabilities
        {
            get { return _terminalCapabilities; }
            set { _terminalCapabilities = value; }
        }

        private string _addTerminalCapabilities;
        /// <summary>
        /// Additional Terminal Capabilities field (9F40) (10 HEX digits)
        /// </summary>
        public string AddTerminalCapabilities
        {
            get { return _addTerminalCapabilities; }
            set { _addTerminalCapabilities = value; }
        }

        private string _terminalType;
        /// <summary>
        /// Terminal Type field (9F35) (2 HEX digits)
        /// </summary>
        public string TerminalType
        {
            get { return _terminalType; }
            set { _terminalType = value; }
        }

        private bool _enableBrandNotPresentFallback;
        /// <summary>
        /// Fallback to swiped transaction when EMV brand not present (default: true)
        /// </summary>
        public bool EnableBrandNotPresentFallback
        {
            get { return _enableBrandNotPresentFallback; }
            set { _enableBrandNotPresentFallback = value; }
        }

        private bool _enableTechnicalFallback;
        /// <summary>
        /// Fallback to swiped transaction when EMV processing full fails (default: true)
        /// </summary>
        public bool EnableTechnicalFallback
        {
            get { return _enableTechnicalFallback; }
            set { _enableTechnicalFallback = value; }
        }

        private bool _enableQuickChip;
        /// <summary>
        /// Enable QuickChip for EMV
        /// </summary>
        public bool EnableQuickChip
        {
            get { return _enableQuickChip; }
            set { _enableQuickChip = value; }
        }

        private bool _enableVisaDebitOptOut;
        /// <summary>
        /// Enable VisaDebit Opt-Out
        /// </summary>
        public bool EnableVisaDebitOptOut
        {
            get { return _enableVisaDebitOptOut; }
            set { _enableVisaDebitOptOut = value; }
        }

        /// <summary>
        /// Optional; when non-empty, Validate requires exactly 10 hex characters after
        /// upper-casing.
        /// </summary>
        private string _standinTvrMask;
        /// <summary>
        /// TVR Bits which when set cause transaction to be authorized standin when 
        /// a connection to the host can not be established.
        /// </summary>
        public string StandinTvrMask
        {
            get { return _standinTvrMask; }
            set { _standinTvrMask = value; }
        }

        /// <summary>
        /// Optional; when non-empty, Validate requires exactly 4 hex characters after upper-casing.
        /// </summary>
        private string _standinTsiMask;
        /// <summary>
        /// TSI Bits which when set cause transaction to be authorized standin when 
        /// a connection to the host can not be established.
        /// </summary>
        public string StandinTsiMask
        {
            get { return _standinTsiMask; }
            set { _standinTsiMask = value; }
        }

        /// <summary>
        /// Serialized under the element name CAPKFileName rather than under the property name.
        /// </summary>
        private string _caKeyFileName;
        /// <summary>
        /// CA Key file. File name only (no path) is copied from the "CAKey"
        /// sub-directory in PTxCore application Data directory
        /// </summary>
        [XmlElement("CAPKFileName")]
        public string CaKeyFileName
        {
            get { return _caKeyFileName; }
            set { _caKeyFileName = value; }
        }

        /// <summary>
        /// Because of XmlElement, each list entry is written as a repeated AID element directly
        /// under this object, with no wrapping list element; Validate requires at least one entry
        /// when EMV is enabled.
        /// </summary>
        private List<PTxCoreConfigAid> _supportedAIDs;
        /// <summary>
        /// The list of AIDs supported by the application. AIDs not in this list will not be
        /// processed.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [XmlElement("AID")]
        public List<PTxCoreConfigAid> SupportedAIDs
        {
            get { return _supportedAIDs; }
            set { _supportedAIDs = value; }
        }

        #endregion

        //============================================================
        #region Constructor and ToString
        //============================================================
        
        public PTxCoreConfigEmv()
        {
            // Strings start empty rather than null so that Validate's ToUpper and Length calls
            // work on a fresh instance; both fallback switches start on, while EMV, QuickChip and
            // Visa debit opt-out start off.
            _enableEMV = false;
            _terminalCapabilities = "";
            _addTerminalCapabilities = "";
            _terminalType = "";
            _enableBrandNotPresentFallback = true;
            _enableTechnicalFallback = true;
            _enableQuickChip = false;
            _enableVisaDebitOptOut = false;
            _standinTvrMask = "";
            _standinTsiMask = "";
            _caKeyFileName = "";
            // Created here so that deserialized AID elements and SetDefaultValues have a list to
            // add to.
            _supportedAIDs = new List<PTxCoreConfigAid>();
        }

        public override string ToString()
        {
            return "PTxCore EMV Properties";
        }

        /// <summary>
        /// Sets the sample values but leaves the fallback, QuickChip and opt-out switches as they
        /// are, and appends one default AID to the existing list instead of replacing it, so each
        /// call adds another entry.
        /// </summary>
        public void SetDefaultValues()
        {
            _enableEMV = true;
            _terminalCapabilities = "E0B8C8";
            _addTerminalCapabilities = "6000F0F001";
            _terminalType = "22";
            _standinTvrMask = "FF7FFF270F";
            _standinTsiMask = "E800";
            _caKeyFileName = "";

            // Add all the AIDs
            PTxCoreConfigAid aid;

            // The new AID fills its own sample values, including its AID string, through its own
            // SetDefaultValues.
            aid = new PTxCoreConfigAid();
            aid.SetDefaultValues();
            _supportedAIDs.Add(aid);
        }

        public void Validate()
        {
            // Only upper-case hex digits match, so each field is upper-cased before it is tested;
            // "e0b8c8" becomes "E0B8C8" and passes.
            Regex regexHex = new Regex(@"^[A-F0-9]+$");

            // With EMV off nothing is checked or normalized, so the fields may hold any text.
            if (_enableEMV)
            {
                // The upper-cased value is stored back, so a successful Validate leaves the
                // configuration normalized.
                _terminalCapabilities = _terminalCapabilities.ToUpper(CultureInfo.InvariantCulture);
                if (_terminalCapabilities.Length != 6)
                    throw new PTxCoreException("EMV TerminalCapabilities field is incorrect length");
                if (!regexHex.IsMatch(_terminalCapabilities))
                    throw new PTxCoreException("EMV TerminalCapabilities field has invalid character(s)");

                _addTerminalCapabilities = _addTerminalCapabilities.ToUpper(CultureInfo.InvariantCulture);
                if (_addTerminalCapabilities.Length != 10)
                    throw new PTxCoreException("EMV AdditionalTerminalCapabilities field is incorrect length");
                if (!regexHex.IsMatch(_addTerminalCapabilities))
                    throw new PTxCoreException("EMV AdditionalTerminalCapabilities field has invalid character(s)");

                // An empty mask skips both checks and stays empty.
                if (_standinTvrMask.Length > 0)
                {
                    _standinTvrMask = StandinTvrMask.ToUpper(CultureInfo.InvariantCulture);
                    if (_standinTvrMask.Length != 10)
                        throw new PTxCoreException("StandinTVRMask field is incorrect length");
                    if (!regexHex.IsMatch(_standinTvrMask))
                        throw new PTxCoreException("StandinTVRMask field has invalid character(s) for");
                }

                if (_standinTsiMask.Length > 0)
                {
                    _standinTsiMask = StandinTsiMask.ToUpper(CultureInfo.InvariantCulture);
                    if (_standinTsiMask.Length != 4)
                        throw new PTxCoreException("StandinTSIMask is incorrect length for " + ToString());
                    if (!regexHex.IsMatch(_standinTsiMask))
                        throw new PTxCoreException("StandinTSIMask has invalid character(s) for " + ToString());
                }

                // Checked before the per-AID loop so that an empty list gets this message.
                if (_supportedAIDs.Count == 0)
                    throw new PTxCoreException("No EMV AIDs are defined");

                foreach (PTxCoreConfigAid aid in _supportedAIDs)
                {
                    // Each AID's own Validate runs before the QuickChip check, so an invalid AID
                    // fails first.
                    aid.Validate();
                }

                if (_enableQuickChip == true)
                {
                    foreach (PTxCoreConfigAid aid in _supportedAIDs)
                    {
                        // Any AID with a positive floor limit blocks QuickChip; zero passes, and a
                        // negative value is not rejected here.
                        if (aid.FloorLimit > 0)
                            throw new PTxCoreException("Floor Limit must be $0 for Quickchip for " + aid.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first configured AID, in list order, whose AID string is a prefix of the
        /// given one, or null when none matches.
        /// </summary>
        public PTxCoreConfigAid RetrieveAid(string aid)
        {
            if (aid == null) return null;
            // Inputs of 10 characters or fewer, including the empty string, never match, whatever
            // is configured.
            if (aid.Length <= 10) return null; // shortest valid AID = A00000051010 (12)
            // Compares each configured AID with the same-length start of the input. Configured
            // "A0000000031010" matches input "A0000000031010", and configured "A000000003" matches
            // that input as a prefix. A configured AID longer than the input fails, though:
            // "A0000000031010" against "A00000000310" compares the whole 12-character input with
            // 14 characters.
            return _supportedAIDs.Find(x => (x.AID == aid.Substring(0, Math.Min(aid.Length, x.AID.Length))));
        }

        /// <summary>
        /// Reports whether the AID that the switch assigns to a brand resolves through RetrieveAid;
        /// brands without a case, and any brand whose AID is absent, give false.
        /// </summary>
        public bool IsCardBrandSupported(PTxCore.CardBrand cardBrand)
        {
            switch (cardBrand)
            {
                // Visa and VisaDebit share one AID, so both give the same answer.
                case PTxCore.CardBrand.Visa:
                case PTxCore.CardBrand.VisaDebit:
                    return ! (RetrieveAid("A0000000031010") == null);
                case PTxCore.CardBrand.MasterCard:
                    return ! (RetrieveAid("A0000000041010") == null);
                case PTxCore.CardBrand.MasterCardMaestro:
                    return ! (RetrieveAid("A0000000043060") == null);
                case PTxCore.CardBrand.Amex:
                    // This AID has 12 characters, which is still above RetrieveAid's 10-character
                    // cutoff.
                    return ! (RetrieveAid("A00000002501") == null);
                // Discover and DinersClub share one AID.
                case PTxCore.CardBrand.Discover:
                case PTxCore.CardBrand.DinersClub:
                    return ! (RetrieveAid("A0000001523010") == null);
                case PTxCore.CardBrand.JCB:
                    return ! (RetrieveAid("A0000000651010") == null);
                case PTxCore.CardBrand.Interac:
                    return ! (RetrieveAid("A0000002771010") == null);
                case PTxCore.CardBrand.GenericDebit:
                    // GenericDebit counts as supported if either of two AIDs is configured.
                    return (RetrieveAid("A0000000980840") != null) || (RetrieveAid("A0000000042203") != null);
                default:
                    return false;
            }
        }

        #endregion
    }
}
