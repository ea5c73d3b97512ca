/*
 * Holds the host address and port of an optional comms agent, together with a switch that enables
 * it. The constructor and SetDefaultValues both leave it disabled, with an empty address and port
 * 0. Validate checks the address and port only while the switch is on, so a disabled agent always
 * passes.
 */
using System.Xml.Serialization;

namespace TELNOVO.PaymentTransactionEngine
{
	/// <summary>
	/// Comms Agent configuration
	/// </summary>
	public class PTxCoreConfigCommsAgent
	{
		private bool _enableCommsAgent;
		private string _ipAddress;
		private int _ipPort;

		public bool EnableCommsAgent
		{
			get { return _enableCommsAgent;  }
			set { _enableCommsAgent = value;  }
		}

		public string IPAddress
		{
			get { return _ipAddress;  }
			set { _ipAddress = value;  }
		}

		public int IPPort
		{
			get { return _ipPort;  }
			set { _ipPort = value;  }
		}

		public PTxCoreConfigCommsAgent()
		{
			_enableCommsAgent = false;
			_ipAddress = "";
			_ipPort = 0;
		}

		public override string ToString()
		{
			return "PTxCore Comms Agent Properties";
		}

		public void SetDefaultValues()
		{
			_enableCommsAgent = false;
			_ipAddress = "";
			_ipPort = 0;
		}

		// Check the Payment Transaction configuration
		public void Validate()
		{
			
			if (_enableCommsAgent)
			{
				if (_ipAddress.Length == 0) throw new PTxCoreException("Comms Agent IP Address is empty");
				if (_ipPort == 0) throw new PTxCoreException("Comms Agent IP Port is invalid");
			}
		}
	}
}
