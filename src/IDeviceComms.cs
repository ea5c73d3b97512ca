using System;

namespace TELNOVO.PaymentTransactionEngine
{
  /// <summary>
  /// The interface for PINPad and Paystation communication agents.
  /// </summary>
  public interface IDeviceComms : IDisposable
  {
    // Event indicating that trace information is available
    event EventHandler<TraceEventArgs> TraceEvent;

    /// <summary>
    /// Method to open the port to the device.
    /// </summary>
    /// <param name="openParameters">Device specific open parameters.</param>
    void Open(params Object[] openParameters);

    /// <summary>
    /// Method to close the port to the device
    /// </summary>
    void Close();

    /// <summary>
    /// Method to cancel the communications (temporarily)
    /// </summary>
    void Cancel();

    /// <summary>
    /// Method to send a data frame to the device
    /// </summary>
    /// <param name="data">The byte array that will be sent to the device</param>
    /// <param name="length">The length of the data in the byte array</param>
    /// <param name="traceLabel">Text descriptor of the transmitted data for trace logging</param>
    /// <returns>The number of bytes sent</returns>
    int Send(byte[] data, int length, string traceLabel);

    /// <summary>
    /// Method to receive a data frame from the device
    /// </summary>
    /// <param name="timeout">Time in seconds to wait for a response from the device</param>
    /// <returns>The data frame (will be a byte[0] array on timeout)</returns>
    byte[] Receive(double timeout);

    /// <summary>
    /// Method to remove a message from the receive buffer.
    /// </summary>
    /// <param name="messageLength"></param>
    /// <param name="traceLabel">Text descriptor of the received data for trace logging</param>
    void RemoveFromReceiveBuffer(int messageLength, string traceLabel);

    /// <summary>
    /// Method to empty the receive buffer
    /// </summary>
    void ClearBuffer();
  }
}
