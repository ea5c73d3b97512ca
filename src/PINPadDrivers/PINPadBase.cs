namespace TELNOVO.PaymentTransactionEngine.PINPadDrivers
{
    /// <summary>
    /// Base of the PIN pad drivers: the results and prompts shared by IPINPad and ICommsAgentPINPadApi.
    /// </summary>
    public abstract class PINPadBase
    {
        /// <summary>
        /// What ended a PIN pad prompt.
        /// </summary>
        public enum PINPadEvent
        {
            None,
            Enter,
            Cancel,
            Timeout,
            Credit,
            Debit
        }

        /// <summary>
        /// The prompt shown for a PIN entry, one per PIN-entry message of Message.PINPadMessageID.
        /// </summary>
        public enum PinEntryPrompt
        {
            ENTER_PIN,
            ENTER_CURRENT_PIN,
            ENTER_NEW_PIN,
            CONFIRM_CURRENT_PIN,
            CONFIRM_NEW_PIN,
            RE_ENTER_PIN
        }
    }
}
