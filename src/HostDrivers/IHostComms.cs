using System;
using System.Linq;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers
{
  /// <summary>
  /// Interface for PTxCore host communications.
  /// </summary>
  public interface IHostComms 
  {
    /// <summary>
    /// Method to release the objects used in the communications of a host driver.
    /// </summary>
    void Dispose();

    /// <summary>
    /// Method to connect to a host and return a connection acknowledgment
    /// </summary>
    /// <param name="connectParameters">Host specific connection parameters.</param>
    /// <returns>True if the connection was successfully made.</returns>
    bool Connect(params Object[] connectParameters);

    /// <summary>
    /// Method to send a data frame to the host.  
    /// The byte array contains the data frame for that host interface driver, and the length of the data
    /// frame is contained within the frame (either implicitly or explicity)
    /// </summary>
    /// <param name="buffer">Byte array containing framed data for the host.</param>
    /// <returns></returns>
    bool Transmit(byte[] buffer);

    /// <summary>
    /// Method to receive an unframed data frame from the host.  
    /// This is used for host communications in which the software is not dealing with the frame
    /// </summary>
    /// <returns></returns>
    byte[] Receive();

    /// <summary>
    /// Method used to disconnect from the host
    /// </summary>
    /// <returns></returns>
    bool Disconnect();

    /// <summary>
    /// return the type name
    /// </summary>
    /// <returns></returns>
    string ToString();
  }
}
