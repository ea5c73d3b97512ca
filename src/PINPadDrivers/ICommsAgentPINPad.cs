using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;

namespace TELNOVO.PaymentTransactionEngine.PINPadDrivers
{
  /// <summary>
  /// PINPad API methods as defined by PTxCore architecture.  All commands are contained within a
  /// transaction context, and may run asynchronously.  
  /// Dependent implementors should understand what is needed to process transactions and what commands
  /// may be executed asynchronously.  At a minimum the methods contained within a transaction scope
  /// must be run synchronously and are as follows:
  /// 
  /// 1. DisplayMessage ( with a default "Welcome" message ) prior to the start of the transaction
  ///    to provide a visual cue that the dependent device is ready for use.
  /// 2. DisplayMessage ( with a default "Welcome" message ) after the end of the transaction
  ///    to provide a visual cue that the dependent device is ready for use.
  /// </summary>
  [ServiceContract(
      SessionMode = SessionMode.Required,
      CallbackContract = typeof(ICommsAgentPINPadApiEvents))]
  public interface ICommsAgentPINPadApi
  {
    /// <summary>
    /// Returns object across the service boundary. WCF can serialize the concrete type only if that
    /// type is known to the contract's serializer on both sides.
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    object GetDriverConfigObject();

    /// <summary>
    /// Builds the driver-side PINPad object from the configuration and the starting tags. The
    /// contract requires sessions, so this object lives for one client session, and later calls
    /// must use the same channel to reach it.
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    void CreatePinpadObj(PTxCoreConfig configObj, Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to determine if connectivity to the PINPad Driver Service has been established and initialized
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool IsOpen();

    /// <summary>
    /// Method to open and initialize the PINPad communications interface.
    /// </summary>
    /// <param name="tagsMap"></param>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    void Open(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Method to close the PINPad communications interface
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    void Close(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Method to read the serial number of the PINPad device
    /// </summary>
    /// <returns></returns>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    String GetSerialNumber(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to perform initialize of PINPad configuration
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool Initialize(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to perform a PINPad download
    /// </summary>
    /// <param name="tagsMap"></param>
    /// <param name="fileName"></param>
    /// <param name="restartDevice"></param>
    /// <returns></returns>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool Download(ref Dictionary<TagsObject.Element, string> tagsMap, string fileName, bool restartDevice);

    /// <summary>
    /// Method to clear the device display
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool ClearDisplay(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to display text on the PINPad screen
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    PINPadBase.PINPadEvent DisplayText1(ref Dictionary<TagsObject.Element, string> tagsMap, string text, bool waitForKey);

    /// <summary>
    /// Function to display stock messages on the PINPad screen
    /// </summary>
    /// <param name="id"></param>
    /// <param name="waitForKey"></param>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    PINPadBase.PINPadEvent DisplayText2(ref Dictionary<TagsObject.Element, string> tagsMap, Message.PINPadMessageID id, bool waitForKey);

    /// <summary>
    /// Method to display a raw text message (up to 5 lines) on the PINPad screen
    /// </summary>
    /// <param name="textLines"></param>
    /// <param name="waitForKey"></param>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    PINPadBase.PINPadEvent DisplayRawText(ref Dictionary<TagsObject.Element, string> tagsMap, string[] textLines, bool waitForKey);

    /// <summary>
    /// Function to prompt for a PIN or Signature using the secure display form
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    PINPadBase.PINPadEvent DisplaySecurePrompt(ref Dictionary<TagsObject.Element, string> tagsMap, Int32 promptIndex, string formName);

    /// <summary>
    /// Function to display a menu of choices on the PINPad
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    PINPadBase.PINPadEvent DisplayMenu(ref Dictionary<TagsObject.Element, string> tagsMap, String title, String[] items);

    /// <summary>
    /// Function to display a custom file on the PINPad
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    PINPadBase.PINPadEvent DisplayCustomForm(ref Dictionary<TagsObject.Element, string> tagsMap, string localFileName, string formName, string[] textLines, bool waitForKey);

    /// <summary>
    /// Function to Display the Welcome screen, which will also monitor the device offline
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool DisplayWelcomeScreen(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to perform a PINPad cancel
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool Cancel(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to load session keys into the PINPad
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool LoadSessionKeys(ref Dictionary<TagsObject.Element, string> tagsMap, string macSessionKey, string pinSessionKey, string msgSessionKey);

    /// <summary>
    /// Function to request a message authentication code (MAC) be generated by passing MAC-able text over the PINPad
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    String GenerateMac(ref Dictionary<TagsObject.Element, string> tagsMap, string macText);

    /// <summary>
    /// Function to request verification of a message authentication code (MAC) by passing MAC-able text
    /// and a MAC to be verified over the PINPad
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool VerifyMac(ref Dictionary<TagsObject.Element, string> tagsMap, string macText, string macValue);

    /// <summary>
    /// Function to request an encryptedBalance be subject to PINPad decryption by passing the field over the PINPad
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool DecryptBalance(ref Dictionary<TagsObject.Element, string> tagsMap, string encryptedBalance, string msgSessionKey);

    /// <summary>
    /// Function to request a manual entry over the PINPad device
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool GetManualEntry(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to request a magnetic stripe card (MSR) swipe through the PINPad device
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool GetSwipe(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to request a swipe or card insert (for contact and or contactless EMV) through the PINPad device.
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool GetSwipeOrInsert(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to request selection of Credit or Debit by PINPad key press
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    PINPadBase.PINPadEvent SelectCreditOrDebit(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to perform Debit operations on a PPROPT HID reader.
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    PINPadBase.PINPadEvent DoMsrDebit(ref Dictionary<TagsObject.Element, string> tagsMap, bool retryAttempt);

    /// <summary>
    /// Function to execute a start of an EMV transaction over the PINPad device
    /// </summary>

    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool EmvStart(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to execute an EMV transaction Execute step over the PINPad device
    /// The PINPad Device will return TxnStatus.CardDataComplete if card application processing is completed.
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool EmvExecute(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to execute an EMV transaction Finish step over the PINPad device
    /// The PINPad Device will return TxnStatus.CardDataComplete if online HOST action is required.
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool EmvFinish(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to cancel any EMV transaction that has started over the PINPad device
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool EmvCancel(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to display text on the EMV display and remove the card.
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool EmvRemoveCard(ref Dictionary<TagsObject.Element, string> tagsMap, string text);

    /// <summary>
    /// Function to check if Card is inserted
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool CheckCardInserted(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to immediately check if the card is inserted
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool IsCardInserted();

    /// <summary>
    /// Function to determine if Signature Capture is supported
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool IsSignatureCaptureSupported();

    /// <summary>
    /// Function to request Signature Capture
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    PINPadBase.PINPadEvent GetSignatureCapture(ref Dictionary<TagsObject.Element, string> tagsMap, string[] textLines);

    /// <summary>
    /// Function to determine if PIN operations are supported
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool IsPinOperationsSupported();

    /// <summary>
    /// Function to request PIN entry over the PINPad
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    PINPadBase.PINPadEvent GetOnlinePin(ref Dictionary<TagsObject.Element, string> tagsMap, PINPadBase.PinEntryPrompt promptType);

    /// <summary>
    /// Function to request EMV Offline PIN entry
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    bool EmvVerifyOfflinePin(ref Dictionary<TagsObject.Element, string> tagsMap);

    /// <summary>
    /// Function to release any resources associated with the PINPad interface
    /// </summary>
    [OperationContract,
    FaultContract(typeof(System.ServiceModel.ExceptionDetail))]
    void Dispose(ref Dictionary<TagsObject.Element, string> tagsMap);
  }

  /// <summary>
  /// The callback interface of the PINPad API that is used to return presentation events to 
  /// the caller when executing API commands.
  /// </summary>
  [ServiceContract]
  public interface ICommsAgentPINPadApiEvents
  {
    /// <summary>
    /// Callback invoked on the client through the session's duplex channel. The client must supply
    /// an implementation when it creates the channel, or the callback cannot be delivered.
    /// </summary>
    [OperationContract]
    void EventLogEventHandler(EventLogArgs e);

    /// <summary>
    /// Trace callback that goes over the same duplex channel as EventLogEventHandler. Its argument
    /// type must be serializable by WCF.
    /// </summary>
    [OperationContract]
    void TraceEventHandler(TraceEventArgs e);
  }
}
