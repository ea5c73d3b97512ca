using System;
using System.ComponentModel;

namespace TELNOVO.PaymentTransactionEngine.PINPadDrivers
{
    /// <summary>
    /// Lists the terminal models a driver can be chosen for. Each member carries a
    /// DescriptionAttribute whose text can be read back through reflection, so the member name and
    /// its display text are kept separately. Renaming a member does not change its description, and
    /// editing a description does not change the name.
    /// </summary>
    public enum PTxCorePINPadDriverType
    {
        /// <summary>
        /// None is the first member and so has the value zero, the default for any uninitialized
        /// field of this type. New models should not be placed ahead of it, or a default value
        /// would stop meaning that no device is selected.
        /// </summary>
        [Description("No PINPad Selected")] None,
        /// <summary>
        /// The members have no explicit values, so each one's number comes from its position: None
        /// is 0, IngenicoCPX is 1, and so on up to VeriFoneXPI at 7. If these values are stored or
        /// passed around as integers, inserting or reordering members changes what the stored
        /// numbers refer to. Add new models at the end, or give them explicit values.
        /// </summary>
        [Description("Ingenico CPX PINPad")]   IngenicoCPX,
        [Description("Ingenico RBA PINPad")]   IngenicoRBA,
        [Description("Ingenico UIA PINPad")]   IngenicoUIA,
        [Description("Modularity MP3 PINPad")] ModularityMP3,
        [Description("UIC PP791 PINPad")]      UICPP791,
        /// <summary>
        /// The member name spells the vendor "VeriFone" while the description uses "Verifone". Code
        /// that parses the name with Enum.Parse matches the member name, not the description text.
        /// </summary>
        [Description("Verifone CXPI PINPad")]  VeriFoneCXPI,
        [Description("Verifone XPI PINPad")]   VeriFoneXPI
    }


    /// <summary>
    /// Interface to be implemented by all PINpad drivers.
    /// </summary>
    public interface IPINPad
    {
        /// <summary>
        /// Occurs when an event is logged.
        /// </summary>
        event EventHandler<EventLogArgs> PINPadEventLog;

        /// <summary>
        /// Occurs when the status of trace debug information is changed.
        /// </summary>
        event EventHandler<TraceEventArgs> PINPadTraceEvent;

        /// <summary>
        /// Opens the communication port and tests communication.
        /// </summary>
        void Open();

        /// <summary>
        /// Gets a value indicating whether the port is currently open.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is open; otherwise, <c>false</c>.
        /// </value>
        bool IsOpen { get; }

        /// <summary>
        /// Closes the communication port.
        /// </summary>
        void Close();

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <returns>the PINpads serial number</returns>
        string GetSerialNumber();

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        bool Initialize();

        /// <summary>
        /// Downloads the specified file.  Some PINpads need to restart to complete the download.  Therefore restartDevice flag can be used to control this behavior.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="restartDevice">if set to <c>true</c> [restart device].</param>
        /// <returns></returns>
        bool Download(string fileName, bool restartDevice);

        /// <summary>
        /// Clears the display.
        /// </summary>
        bool ClearDisplay();

        /// <summary>
        /// Displays the text.
        /// </summary>
        /// <param name="text">The text to be displayed.</param>
        /// <param name="waitForKey">if set to <c>true</c> [wait for key button press].</param>
        PINPadBase.PINPadEvent DisplayText(string text, bool waitForKey);

        /// <summary>
        /// Displays the text from PTxCore.
        /// </summary>
        /// <param name="id">The text constant.</param>
        /// <param name="waitForKey">if set to <c>true</c> [wait for key button press].</param>
        PINPadBase.PINPadEvent DisplayText(Message.PINPadMessageID id, bool waitForKey);

        /// <summary>
        /// Displays the no form message.
        /// </summary>
        /// <param name="textLines">The text lines.</param>
        /// <param name="waitForKey">if set to <c>true</c> [wait for key button press].</param>
        PINPadBase.PINPadEvent DisplayRawText(string[] textLines, bool waitForKey);

        /// <summary>
        /// Displays the secure prompt.
        /// </summary>
        /// <param name="promptIndex">Index of the prompt.</param>
        /// <param name="formName">Name of the form.</param>
        PINPadBase.PINPadEvent DisplaySecurePrompt(int promptIndex, string formName);    

        /// <summary>
        /// Displays the menu.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="items">The items.</param>
        PINPadBase.PINPadEvent DisplayMenu(string title, string[] items);

        /// <summary>
        /// Displays a custom form (the form must already exist on the device).
        /// </summary>
        /// <param name="localFileName">Name of the local file.</param>
        /// <param name="formName">Name of the form.</param>
        /// <param name="textLines">The text lines.</param>
        PINPadBase.PINPadEvent DisplayCustomForm(string localFileName, string formName, string[] textLines, bool waitForKey);

        /// <summary>
        /// Displays the welcome screen.
        /// </summary>
        bool DisplayWelcomeScreen();

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        bool Cancel();

        /// <summary>
        /// Loads the session keys.
        /// </summary>
        /// <param name="macSessionKey">The mac session key.</param>
        /// <param name="pinSessionKey">The pin session key.</param>
        /// <param name="msgSessionKey">The MSG session key.</param>
        bool LoadSessionKeys(string macSessionKey, string pinSessionKey, string msgSessionKey);

        /// <summary>
        /// Generates the mac.
        /// </summary>
        /// <param name="macText">The mac text.</param>
        string GenerateMac(string macText);

        /// <summary>
        /// Verifies the mac
        /// </summary>
        /// <param name="macText">The mac text.</param>
        /// <param name="macValue">The mac.</param>
        bool VerifyMac(string macText, string macValue);

        /// <summary>
        /// Decrypts the balance.
        /// </summary>
        /// <param name="encryptedBalance">The encrypted balance.</param>
        bool DecryptBalance(string encryptedBalance, string msgSessionKey);

        /// <summary>
        /// Manuals the entry.
        /// </summary>
        bool GetManualEntry();

        /// <summary>
        /// Swipes this instance.
        /// </summary>
        bool GetSwipe();

        /// <summary>
        /// Get swipe or insert for the EMV future enhancement.
        /// </summary>
        bool GetSwipeOrInsert();

        /// <summary>
        /// Selects the credit or debit button.
        /// </summary>
        PINPadBase.PINPadEvent SelectCreditOrDebit();

        /// <summary>
        /// Get the DEBIT TRACK2
        /// </summary>
        /// <param name="retryAttempt"></param>
        PINPadBase.PINPadEvent DoMsrDebit(bool retryAttempt);

        /// <summary>
        /// EMVs the start.
        /// </summary>
        bool EmvStart();

        /// <summary>
        /// EMVs the execute.
        /// </summary>
        bool EmvExecute();

        /// <summary>
        /// EMVs the finish.
        /// </summary>
        bool EmvFinish();

        /// <summary>
        /// EMV Cancel
        /// </summary>
        bool EmvCancel();

        /// <summary>
        /// EMV Remove Card
        /// </summary>
        bool EmvRemoveCard(string text);

        /// <summary>
        /// Checks if card was inserted.
        /// </summary>
        bool CheckCardInserted();

        /// <summary>
        /// Gets a value indicating whether card is inserted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if card is inserted; otherwise, <c>false</c>.
        /// </value>
        bool IsCardInserted { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is singlature capture supported.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is signature capture supported; otherwise, <c>false</c>.
        /// </value>
        bool IsSignatureCaptureSupported { get; }

        /// <summary>
        /// Signatures the capture.
        /// </summary>
        /// <param name="textLines">The text lines.</param>
        PINPadBase.PINPadEvent GetSignatureCapture(string[] textLines);

        /// <summary>
        /// Gets a value indicating whether this PINPad supports pin operations.
        /// </summary>
        /// <value>
        ///   <c>true</c> if PIN operations are supported; otherwise, <c>false</c>.
        /// </value>
        bool IsPinOperationsSupported { get; }

        /// <summary>
        /// Gets the on line pin.
        /// </summary>
        /// <param name="promptType">Type of the prompt.</param>
        PINPadBase.PINPadEvent GetOnlinePin(PINPadBase.PinEntryPrompt promptType);

        /// <summary>
        /// EMV Get Offline Pin
        /// </summary>
        bool EmvVerifyOfflinePin();

        /// <summary>
        /// Destroys the driver.
        /// </summary>
        void Dispose();

    }
}
