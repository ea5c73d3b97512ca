using System.Xml.Serialization;

using TELNOVO.PaymentTransactionEngine.HostDrivers;

namespace TELNOVO.PaymentTransactionEngine
{
	/// <summary>
	/// PTxCore Host Properties
	/// </summary>
	public class PTxCoreConfigHost
	{
        //========================
        #region Global Properties
        //========================

        private PTxCoreHostDriverType _hostDriverType = PTxCoreHostDriverType.None;
        /// <summary>
        /// Host Driver used to route transactions (such as)
        ///    "Host=None"                       // No Host driver available
        /// </summary>
        public PTxCoreHostDriverType HostDriverType
        {
            get { return _hostDriverType; }
            set { _hostDriverType = value; }
        }

        private string _terminalID;
        /// <summary>
        /// Terminal identificatin NHOST MID (M1..M8)
        /// </summary>
        public string TerminalID
        {
            get { return _terminalID; }
            set { _terminalID = value; }
        }

        private string _merchantID;
        /// <summary>
        /// MerchantID of the merchnat to which the terminal belongs (M01..M08)
        /// </summary>
        public string MerchantID
        {
            get { return _merchantID; }
            set { _merchantID = value; }
        }

        private int _hostTimeout;
        /// <summary>
        /// Timeout (seconds) to wait for a response from the host being accessed
        /// </summary>
        public int HostTimeout
        {
            get { return _hostTimeout; }
            set { _hostTimeout = value; }
        }

		/// <summary>
		/// Unlike the other fields, this one and HostTimeout keep their int default of 0 until
		/// SetDefaultValues assigns them.
		/// </summary>
		private int _standinFloorLimit;
		/// <summary>
		/// STAND-IN Floor Limit used when connection to the host fails
		/// DEFAULT: 0 - so things will fail when connections can not be established
		/// </summary>
		public int StandinFloorLimit
		{
			get	{ return _standinFloorLimit;  }
			set	{ _standinFloorLimit = value; }
		}

        private string _hostIPAddress;
        /// <summary>
        /// IP address used to communicate with the host.
        /// This can be: Hostname, fully-qualified Hostname, IPv4 IP address, IPv6 IP address
        /// </summary>
        public string HostIPAddress
        {
            get { return _hostIPAddress; }
            set { _hostIPAddress = value; }
        }

        private int _hostIPPort;
        /// <summary>
        /// Port used to communicate with the host when communicating via TCP/IP
        /// </summary>
        public int HostIPPort
        {
            get { return _hostIPPort; }
            set { _hostIPPort = value; }
        }

        private bool _enableSSL;
        /// <summary>
        /// Enable SSL (for secure communications between PTxApp and the Host)
        /// </summary>
        public bool EnableSSL
        {
            get { return _enableSSL; }
            set { _enableSSL = value; }
        }

        private string _hostSSLServer;
        /// <summary>
        /// Override the server name that will be validated against for the secure connection.
        /// </summary>
        public string HostSSLServer
        {
            get { return _hostSSLServer; }
            set { _hostSSLServer = value; }
        }

        private bool _enablePartialAuths;
        /// <summary>
        /// Enable support for partial authorizations
        /// </summary>
        public bool EnablePartialAuths
        {
            get { return _enablePartialAuths; }
            set { _enablePartialAuths = value; }
        }

        #endregion


        //========================
        #region Constructor
        //========================
        
        public PTxCoreConfigHost()
        {
			_terminalID = "";
			_merchantID = "";
            _hostIPAddress = "";
            _hostIPPort = 0;
            _hostSSLServer = "";
        }

        public override string ToString()
        {
            return "PTxCore Host Properties";
        }

        /// <summary>
        /// Even after this the driver type is None, so Validate still returns without checking
        /// anything until a driver type is chosen.
        /// </summary>
        public void SetDefaultValues()
        {
            _hostDriverType = PTxCoreHostDriverType.None;
            _terminalID = "AA000001";
            _merchantID = "BB000001";
			_hostTimeout = 20;
			_standinFloorLimit = 500;
            _hostIPAddress = "192.168.1.1";
            _hostIPPort = 443;
            _enableSSL = false;
            _hostSSLServer = "192.168.1.1";
        }

        public void Validate()
        {
            // With no host driver selected, every other host field is ignored and may hold any
            // value.
            if (_hostDriverType == PTxCoreHostDriverType.None) return;

            if (_hostTimeout <= 0)
				throw new PTxCoreException("Host Timeout value must be > 0");

			// Only emptiness is checked, so HostIPPort is never validated and the address is never
			// parsed.
			if (_hostIPAddress.Length == 0)
                throw new PTxCoreException("Host HostIPAddress field is empty");

            // HostSSLServer must be set only when SSL is enabled; otherwise it may be empty.
            if (_enableSSL && (_hostSSLServer.Length == 0))
                throw new PTxCoreException("Host HostSSLServer field is empty");
        }

        #endregion
    }
}
