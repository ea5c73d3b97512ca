using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TELNOVO.PaymentTransactionEngine;
using TELNOVO.PaymentTransactionEngine.HostDrivers;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers
{
  // Enumerated types representing the Host Drivers defined for PTxCore.
  public enum PTxCoreHostDriverType
  {
    /// <summary>
    /// Zero is the enum default, so an unset driver type reads as None. The description here is the
    /// text shown for "no host".
    /// </summary>
    [Description("No Host Selected")]
    None = 0,                   // No Host
    /// <summary>
    /// Each member has an explicit number, so reordering or inserting members does not change the
    /// value of existing ones. A stored or configured number keeps its meaning only while these
    /// numbers stay fixed.
    /// </summary>
    [Description("Chase Paymentech PNS ISO8583 Host")]
    ChasePNSISO = 1,            // Chase Paymentech PNS_ISO Host
    [Description("Credorax API")]
    CredoraxAPI = 2,            // Credorax API
    [Description("Elavon Encompass Host")]
    ElavonEncompass = 3,        // Elavon Encompass Host
    [Description("Elavon ISO8583 Host")]
    ElavonISO = 4,              // Elavon ISO Host
    [Description("Global Payments East ISO8583 Host")]
    GPIEastISO = 5,             // Global Payments East ISO Host
    [Description("Global Payments East Text Host")]
    GPIEastText = 6,            // Global Payments East Text Host
    /// <summary>
    /// The Description strings are display text only. Renaming one changes labels but not the
    /// stored numeric value.
    /// </summary>
    [Description("Global Payments Enterprise Hub")]
    GPIEnterpriseHub = 7,       // Global Payments Enterprise Hub
    [Description("Global Payments Global Transport Host")]
    GPIGT = 8,                  // Global Payments Global Transport Host
    [Description("Global Payments North Host")]
    GPINorth = 9,               // Global Payments North Host
    [Description("National Bankcard EPOS Host")]
    NBSEPOS = 10,               // National Bankcard EPOS Host
    /// <summary>
    /// Add new drivers with the next unused number instead of reusing one. An old stored number
    /// would otherwise select a different host.
    /// </summary>
    [Description("UL TLV Host Simulator")]
    ULTLV = 11                  // UL TLV Host
  };

  /// <summary>
  /// Interface for PTxCore Host Drivers
  /// </summary>
  public interface IHost
  {
    /// <summary>
    /// Event fires when driver has response to cancel, or when a response notification is available asynchronously.
    /// This event can be used to post any driver status updates as neccessary.
    /// </summary>
    event EventHandler<HostDriverCallbackEventArgs> HostDriverCallbackEvent;

    /// <summary>
    /// Event fires to report back relevant printer status events.
    /// </summary>
    event EventHandler<PrinterEventArgs> PrinterEvent;

    /// <summary>
    /// Event for reporting back event log messages from host encounters.
    /// </summary>
    event EventHandler<EventLogArgs> HostEventLog;

    /// <summary>
    /// Event for reporting back trace information from device encounters.
    /// </summary>
    event EventHandler<TraceEventArgs> HostTraceEvent;

    /// <summary>
    /// Method to initialize the host, and create any related objects, but to no connect
    /// </summary>
    void Open();

    /// <summary>
    /// Property to indicate that the host is ready for operations
    /// </summary>
    bool IsOpen { get; }

    /// <summary>
    /// Method to close the host, and release any related objects
    /// </summary>
    void Close();

    /// <summary>
    /// Function to determine if an admin transaction type is allowed. Hosts may not support
    /// the same set of transaction types.  This function provides the ability to disallow
    /// an admin transaction type if it's not supported.
    /// </summary>
    /// <param name="txnType"></param>
    /// <returns></returns>
    bool IsAdminTransactionTypeAllowed(PTxCore.TxnType txnType);

    /// <summary>
    /// Function to determine if a manual transaction type is allowed. Hosts may not support
    /// the same set of transaction types.  This function provides the ability to disallow
    /// a manual transaction type if it's not supported.
    /// </summary>
    /// <param name="txnType"></param>
    /// <param name="txnClass"></param>
    /// <returns></returns>
    bool IsManualTransactionTypeAllowed(PTxCore.TxnType txnType, PTxCore.TxnClass txnClass);

    /// <summary>
    /// Function to determine if MSR transaction type is allowed. Hosts may not support
    /// the same set of transaction types.  This function provides the ability to disallow
    /// an MSR transaction type if it's not supported.
    /// </summary>
    /// <param name="txnType"></param>
    /// <param name="txnClass"></param>
    /// <returns></returns>
    bool IsMsrTransactionTypeAllowed(PTxCore.TxnType txnType, PTxCore.TxnClass txnClass);

    /// <summary>
    /// Function to determine if EMV transaction type is allowed. Hosts may not support
    /// the same set of transaction types.  This function provides the ability to disallow
    /// an EMV transaction type if it's not supported.
    /// </summary>
    /// <param name="txnType"></param>
    /// <param name="txnClass"></param>
    /// <param name="aid"></param>
    /// <returns></returns>
    bool IsEmvTransactionTypeAllowed(PTxCore.TxnType txnType, PTxCore.TxnClass txnClass, string aid);

    /// <summary>
    /// Function to determine if the host requires an adjustment, if so, the transaction 
    /// to perform the adjustment will be performed
    /// </summary>
    /// <returns>False for any error, including timeout or ARQC</returns>
    bool IsAdjustmentReqd();

    /// <summary>
    /// Function to determine if reversal is allowed for a transaction
    /// </summary>
    /// <param name="originalTxnType">Type of transaction for which reversal is required</param>
    /// <param name="txnClass">txnClass object of completed order</param>
    /// <returns>True if reversal is allowed, false if reversal is not allowed, either transaction already voided or host does not support reversal</returns>
    bool isReversalAllowed(PTxCore.TxnType originalTxnType, PTxCore.TxnClass txnClass);

    /// <summary>
    /// Function to determine if refunds are offline approved within transaction limits (preset to $100 in client for processing)
    /// </summary>
    /// <returns>True if refunds are offline approved, false otherwise</returns>
    bool GetOfflineApproval();

    /// <summary>
    /// Main function to execute transaction
    /// </summary>
    /// <returns>False for any error, including timeout or Decline</returns>
    bool Transaction();

    /// <summary>
    /// Function to send an adjustment if required to process host
    /// </summary>
    /// <returns>False for any error, including timeout or ARQC</returns>
    bool Adjustment();

    /// <summary>
    /// Function to execute specified type of reversal
    /// </summary>
    /// <returns>False for any error, including timeout or Decline</returns>
    bool Reversal(PTxCore.ReversalType reversalType);

    /// <summary>
    /// Function to perform Settlement
    /// </summary>
    /// <returns>False for any error, including timeout or Decline</returns>
    bool Settlement(List<TxnRecord> txnList);

    /// <summary>
    /// Method to perform a parameter download.  Not all hosts support parameter download operations.
    /// </summary>
    /// <returns></returns>
    bool ParameterDownload();

    /// <summary>
    /// Method to send a printer event message that triggers the PTxCore presentation layer to provide receipt.
    /// </summary>
    /// <param name="receiptCopy"></param>
    void PrintReceipt(PrinterBase.PrinterEventType receiptCopy);

    /// <summary>
    /// Method to print settlement total on a settlement report
    /// </summary>
    void PrintSettlementReport();

    /// <summary>
    /// Method to finalize the host interface of the PTxCore, and release any objects that it had
    /// instantiated.  Typically is called right before the calling application exits.
    /// </summary>
    void Dispose();
  }
}
