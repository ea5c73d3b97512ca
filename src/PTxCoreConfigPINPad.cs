/*
 * Holds the PIN pad driver settings: the driver type, the connection type, and the serial or
 * TCP/IP address details. Validate skips everything when the driver is None. Otherwise it checks
 * only the fields of the chosen connection type and throws PTxCoreException on the first empty
 * one.
 */
using System;
using System.Xml.Serialization;

using TELNOVO.PaymentTransactionEngine.PINPadDrivers;

namespace TELNOVO.PaymentTransactionEngine
{
	/// <summary>
	/// PTxCore PINPad Driver Properties
	/// </summary>
	public class PTxCoreConfigPINPad
	{

        //============================
        #region Global Properties
        //============================

        private PTxCorePINPadDriverType _pinpadDriverType = PTxCorePINPadDriverType.None;
        /// <summary>
        /// PINPad Driver Type
        ///    "PINPad=None"             // No PINPad
        ///    "PINPad=VeriFoneXPI"      // VeriFone with XPI protocol - SERIAL port
        /// </summary>
        public PTxCorePINPadDriverType PINPadDriverType
        {
            get { return _pinpadDriverType; }
            set { _pinpadDriverType = value; }
        }

		private PTxCore.DeviceConnectionType _connectionType;
		/// <summary>
		/// PINPad connection type
		/// </summary>
		public PTxCore.DeviceConnectionType ConnectionType
		{
			get { return _connectionType; }
			set { _connectionType = value; }
		}

		/// <summary>
		/// Used only when ConnectionType is SerialPort.
		/// </summary>
		private string _serialCommPort;
        /// <summary>
        /// PINPad COM Port
        /// </summary>
        public string SerialCommPort
        {
            get { return _serialCommPort; }
            set { _serialCommPort = value; }
        }

        /// <summary>
        /// Used only for Ethernet connections, together with IPPort.
        /// </summary>
        private string _ipAddress;
        /// <summary>
        /// PINPad TCP/IP Target Address
        /// </summary>
        public string IPAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        private int _ipPort;
        /// <summary>
        /// PINPad TCP/IP Target Port
        /// </summary>
        public int IPPort
        {
            get { return _ipPort; }
            set { _ipPort = value; }
        }

		#endregion
        
        //======================
        #region Constructor
        //======================
        
        public PTxCoreConfigPINPad()
        {
            // The driver type stays None from its initializer, and the connection type and port
            // keep their default values; the strings start empty so that Validate's Length checks
            // work.
            _serialCommPort = "";
            _ipAddress = "";
        }

        public override string ToString()
        {
            return "PTxCore PINPad Driver Properties";
        }

        /// <summary>
        /// Switches to a serial-connected driver on COM1 and clears the network settings.
        /// </summary>
        public void SetDefaultValues()
        {
            _pinpadDriverType = PTxCorePINPadDriverType.VeriFoneXPI;
			_connectionType = PTxCore.DeviceConnectionType.SerialPort;
			_serialCommPort = "COM1";
			_ipAddress = "";
            _ipPort = 0;
        }

        public void Validate()
        {
            // With no PIN pad, no other field is checked.
            if (_pinpadDriverType == PTxCorePINPadDriverType.None)
                return;

			// Only SerialPort and Ethernet are checked; any other connection type passes without
			// checks.
			if (_connectionType == PTxCore.DeviceConnectionType.SerialPort)
			{
				if (_serialCommPort == null || _serialCommPort.Length == 0)
					throw new PTxCoreException("PINPad SerialCommPort field is empty");
			}
			else if (_connectionType == PTxCore.DeviceConnectionType.Ethernet)
			{
				if (_ipAddress.Length == 0)
					throw new PTxCoreException("PINPad IPAddress field is empty");
				// Only zero is rejected; the port range is not otherwise checked.
				if (_ipPort == 0)
					throw new PTxCoreException("PINPad IPPort field is invalid");
			}
		}

        #endregion
    }
}
