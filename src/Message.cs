/*
 * Maps three sets of enum message identifiers (operator, PIN pad and receipt) to localized text
 * held in embedded resource tables, with one ResourceManager per language slot in each set. A
 * lookup uses the enum member's name as the resource key, picks a manager by casting a language
 * value to an int index, and returns that manager's string. Operator text takes its language from
 * PTxCoreProperties.SystemLanguage. PIN pad and receipt text take their language from the caller
 * and fall back to English when the value is not a defined PTxCore.Language member. The Set
 * methods swap a manager into a slot, so every later lookup through that slot reads from the
 * replacement.
 */
using System;
using System.Resources;
using System.Reflection;

namespace TELNOVO.PaymentTransactionEngine
{
    /// <summary>
    ///  This file contains values for in-process language selection. 
    /// </summary>
    public static class Message
    { 

        /// <summary>
        /// Each member's name, not its number, is the key passed to GetString, so a new member
        /// needs an entry of exactly that name in every operator resource table; otherwise
        /// GetString returns null for it.
        /// </summary>
        public enum OperatorMessageID
        {
            /// <summary>
            /// Setting NONE to -1 makes the members after it number from 0 upward. Inserting or
            /// reordering members renumbers every later one, but it does not change which text a
            /// lookup returns, since lookups go by name.
            /// </summary>
            NONE = -1,
            ACCOUNT_TYPE_INVALID,
            ADDITIONAL_REQUEST_DATA_INVALID,
            ADJUSTMENT_ERROR,
            ADMIN_TRAN_TYPE_NOT_SUPPORTED,
            AID_NOT_SUPPORTED,
            APPROVED,
            CAKEY_LIST_EMPTY,
            CALLBACK_DELEGATE_ERROR,
            CALLBACK_HANDLER_NOT_DEFINED,
            CALLBACK_TIMEOUT,
            CARD_CHECK_ERROR,
            CARD_DOESNT_MATCH_ORIGINAL_TRANSACTION,
            CARD_ENTRY,
            CARD_ENTRY_ERROR,
            CARD_ENTRY_METHOD_DOESNT_MATCH_ORIGINAL_TRANSACTION,
            CARD_ENTRY_METHOD_INVALID,
            CARD_NOT_SUPPORTED,
            CHIP_REVERSAL_ERROR,
            COMMS_AGENT_EXCEPTION,
            COMMS_AGENT_CONNECTION_ERROR,
            CONFIGURATION_OBJECT_NOT_INITIALIZED,
            COULD_NOT_OPEN_COMM_PORT,
            COULD_NOT_OPEN_SOCKET,
            CREATE_OBJECT_ERROR,
            CREDIT_TRAN_TYPE_NOT_SUPPORTED,
            CURRENCY_CODE_INVALID,
            DATABASE_CAPACITY_ERROR,
            DEBIT_TRAN_TYPE_NOT_SUPPORTED,
            DOWNLOAD_FILE_ERROR,
            DRIVER_FILE_ERROR,
            DRIVER_FILE_NOT_WRITABLE,
            DRIVER_NOT_OPEN,
            DRIVER_SETTINGS_FILE_ERROR,
            DRIVER_SETTINGS_FILE_NOT_WRITABLE,
            DRIVER_SETTINGS_FILE_WRITE_ERROR,
            DRIVER_SETTINGS_FOLDER_ERROR,
            DRIVER_SETTINGS_OBJECT_ERROR,
            E2EE_MODE_DOES_NOT_SUPPORT_THIS_FUNCTION,
            EMPTY_HOST_MESSAGE,
            EMV_CONFIGURATION_ERROR,
            EMV_REQUEST_DATA_INVALID,
            EMV_TRANSACTION_ONLY,
            EXPIRY_DATE_MISMATCH,
            EVENTLOG_DELEGATE_ERROR,
            EVENTLOG_FILE_ERROR,
            EVENTLOG_FOLDER_ERROR,
            EVENTLOG_WRITE_ERROR,
            FILE_NOT_FOUND,
            FORM_FILE_ERROR,
            FORM_NOT_CONFIGURED,
            FUNCTION_NOT_SUPPORTED,
            GENERATE_HOST_APPROVAL_TXNTYPE_INVALID,
            GET_OFFLINE_APPROVAL_ERROR,
            HOST_ADDRESS_INVALID,
            HOST_DRIVER_CALLBACK_DELEGATE_ERROR,
            HOST_DRIVER_FILE_ERROR,
            HOST_DRIVER_FILE_INFO_INVALID,
            HOST_KEY_ERROR,
            HOST_KEY_EXCHANGE,
            HOST_NOT_CONNECTED,
            HOST_OBJECT_NOT_DEFINED,
            HOST_PARAMETER_DOWNLOAD,
            HOST_PORT_INVALID,
            HOST_PROCESSING,
            HOST_SETTLEMENT,
            HOST_TIMEOUT,
            INITIALIZING_PINPAD,
            INVALID_CALLBACK_DATA,
            INVALID_CRYPTOGRAM_TYPE,
            INVALID_E2EE_MODE,
            INVALID_HOST_RESPONSE_DATA,
            INVALID_TRANSACTION_TYPE,
            KEY_MANAGEMENT_MODE_DOES_NOT_SUPPORT_THIS_FUNCTION,
            KEY_MANAGEMENT_MODE_NOT_SUPPORTED_BY_HOST,
            LOAD_BINTABLE_FILE_ERROR,
            LOAD_CAKEY_FILE_ERROR,
            LOAD_CONFIG_FILE_ERROR,
            LOAD_VISADRLTABLE_FILE_ERROR,
            MANUAL_ENTRY_NOT_ALLOWED,
            MISSING_BASE24_FID_HANDLER,
            MISSING_DRIVER_OBJECT_CLASS,
            MISSING_HOST_ENGINE_HANDLER,
            MISSING_ISO8583_HANDLER,
            MISSING_MERCHANTID_TERMINALID,
            MISSING_OR_INVALID_DATA_ELEMENT,
            MISSING_ORIGINAL_TXN_BATCH_RECORD,
            MISSING_TXN_BATCH_RECORD,
            NO_COMM_PORT_SELECTED,
            NO_EMV_AIDS_DEFINED,
            NO_HOST_SELECTED,
            NO_PINPAD_SELECTED,
            NOT_ALLOWED_FOR_PARTIAL_EMV_TXN,
            NOT_ALLOWED_FOR_QUICKCHIP,
            NOT_APPROVED,   
            NOT_COMPLETED, 
            OPEN_SOCKET_FAILED,
            OPERATION_NOT_SUPPORTED,
            OPERATION_NOT_VALID_BRANCH_TERMINAL,
            OPERATION_NOT_VALID_NON_BRANCH_TERMINAL,
            ORIGINAL_TRANSACTION_DATETIME_NOT_SET,
            PAN_MISMATCH,
            PARAMETER_DOWNLOAD_ERROR,
            PIN_BLOCK_INVALID,
            PINPAD_DRIVER_FILE_ERROR,
            PINPAD_OBJECT_NOT_DEFINED,
            POINT_OF_SERVICE_DATA_INVALID,
            POS_DISPLAY_DELEGATE_ERROR,
            POS_PROCESSING,
            PRINTER_DELEGATE_ERROR,
            PRINTER_FILE_ERROR,
            PRINTER_FILE_WRITE_ERROR,
            PRINTER_FOLDER_ERROR,
            PROMPT_FILE_NOT_CONFIGURED,
            PTXENGINE_ERROR, 
            RECEIVE_BUFFER_OVERRUN,
            REVERSAL_CLASS_NOT_SUPPORTED,
            REVERSAL_ERROR,
            REVERSAL_HOST_REVERSAL_PENDING,
            REVERSAL_TYPE_INVALID,
            REQUEST_MAC_FAILURE,
            SAVE_BINTABLE_FILE_ERROR,
            SAVE_CAKEY_FILE_ERROR,
            SAVE_CONFIG_FILE_ERROR,
            SAVE_VISADRLTABLE_FILE_ERROR,
            SETTLEMENT_ERROR,
            SSL_AUTHENTICATION_FAILED,
            SSL_NOT_SUPPORTED,            
            SSL_REQUIRED,
            SSL_SERVER_NAME_INVALID,
            STATE_EXECUTION_ERROR,
            STATS_FILE_ERROR,            
            STATS_FOLDER_ERROR,
            TAGSOBJECT_DELEGATE_ERROR,
            TRACE_DELEGATE_ERROR,
            TRACE_FILE_ERROR,
            TRACE_FILE_WRITE_ERROR,
            TRACE_FOLDER_ERROR,
            TRACK2_INVALID,
            TRAN_CLASS_NOT_SUPPORTED,
            TRAN_TYPE_NOT_SUPPORTED,
            TRAN_TYPE_NOT_SUPPORTED_BY_HOST,
            TRANSACTION_CANT_BE_COMPLETED,
            TRANSACTION_CANT_BE_VOIDED,
            TRANSACTION_COMPLETION_INVALID,
            TRANSACTION_ERROR,  
            TRANSACTION_VOID_PREAUTH_INVALID,
            TRANSACTION_VOID_PURCHASE_INVALID,
            TRANSACTION_VOID_RETURN_INVALID,
            TRANSMIT_FAILED,
            TRANSMIT_MESSAGE_NULL,
            TXN_BATCH_EMPTY,
            TXN_BATCH_ERROR,
            TXN_BATCH_FILE_ERROR,
            TXN_BATCH_FOLDER_ERROR,
            TXN_BATCH_NOT_AVAILABLE,
            TXN_OBJECT_NOT_DEFINED,
            UNHANDLED_PROCESSING_CODE,
            UNSUPPORTED_CURRENCY_CODE,
            UNSUPPORTED_DEVICE_CONNECTION_TYPE,
            UNSUPPORTED_HOST,
            UNSUPPORTED_PINPAD,
            USB_DEVICE_NOT_ATTACHED,
            VEGA_INIT_FILE_MISSING,
            WAITING_FOR_SIGNATURE,
        }
        /// <summary>
        /// PIN pad prompts and labels; the same name-as-key rule applies against the PINPad
        /// resource table in each language slot.
        /// </summary>
        public enum PINPadMessageID
        {
            /// <summary>
            /// As in the operator enum, -1 keeps the first real member at 0; calling GetPINPadText
            /// with NONE asks the resource table for the key "NONE".
            /// </summary>
            NONE = -1,
            AMOUNT_CONFIRMATION,
            APP_BLOCKED, 
            APPROVED, 
            APPROVED_SIGN, 
            AUTHORIZATION, 
            AUTHORIZING, 
            BALANCE, 
            BALANCE_INQUIRY, 
            CARD_BLOCKED, 
            CARD_ERROR, 
            CARD_NOT_ACCEPTED, 
            CARD_NOT_SUPPORTED,  
            CARD_ONLY,
            CARD_READ_OK, 
            CARD_VERIFY,  
            CARDHOLDER_BALANCE, 
            CASH_ADVANCE,
            CASHBACK, 
            CASHBACK_AMOUNT, 
            CHEQ, 
            CHEQUING, 
            CLEAR_DISPLAY, 
            CONFIRM_AMOUNT, 
            CONFIRM_CURRENT_PIN, 
            CONFIRM_NEW_PIN,
            CREDIT, 
            DEBIT, 
            DECLINED, 
            DISCHARGE, 
            DOWN, 
            DOWNLOADING_FILE, 
            ENTER_CURRENT_PIN, 
            ENTER_NEW_PIN, 
            ENTER_PIN, 
            ERROR_OTHER_CARD,
            FOR_INSTRUCTIONS,
            INITIALIZING,
            INSERT_CARD,
            INSERT_OR,
            INSERT_OR_SWIPE_CARD, 
            INSERT_TAP_OR, 
            INVALID_PIN, 
            LAST_PIN_TRY, 
            NEW_PINS_DO_NOT_MATCH_RETRY,
            NOT_APPROVED, 
            NOT_APPROVED_COMM_ERROR, 
            NOT_AVAILABLE, 
            NOT_COMPLETED, 
            PIN_ERROR_RETRY, 
            PLEASE_ENTER_CARD_NUMBER, 
            PLEASE_ENTER_CARD_VERIFICATION_CODE, 
            PLEASE_ENTER_EXPIRY_DATE,  
            PLEASE_SIGN, 
            PLEASE_WAIT, 
            PRESENT_ONE,  
            PRESS_OK,
            PURCHASE, 
            PURCHASE_VOID, 
            RE_ENTER_PIN, 
            REMOVE_CARD, 
            RETURN, 
            RETURN_VOID, 
            SAV, 
            SAVINGS, 
            SEE_PHONE, 
            SELECT_ACCOUNT, 
            SELECT_APP, 
            SELECT_CARD_TYPE, 
            SELECT_LANGUAGE, 
            SIGNATURE,  
            SWIPE_CARD, 
            TAP_CARD, 
            TIP_AMOUNT, 
            TOTAL_AMOUNT, 
            TRY_AGAIN, 
            UP, 
            USE_CHIP, 
            USE_MAG_STRIPE,
            WELCOME
        }
        /// <summary>
        /// Receipt labels and captions, looked up by member name in the Receipt resource tables.
        /// </summary>
        public enum ReceiptMessageID
        {
            NONE = -1,
            ACI_ISO,
            ATC_AC_LABEL,
            AMOUNT,
            APPROVED,
            AUTH_ONLY, 
            AVS_RESULT_CODE,
            BATCH_NUM,
            CASH_ADVANCE,
            CASHBACK, 
            CASHBENEFIT, 
            CHEQUING,
            CHIP_ABBREVIATION,
            CUSTOMER_CODE,
            CUSTOMER_COPY,
            CVV_RESULT_CODE,
            DEBIT_ACCOUNT, 
            DECLINED, 
            DEFAULT, 
            DESCRIPTION, 
            DISCHARGE, 
            EBT_ACCOUNT, 
            EBT_VOUCHER_NUMBER ,
            EMV_OFFLINE_DATA,  
            FOODSTAMP, 
            EXP, 
            FALLBACK_ABBREVIATION, 
            HOST_TOTALS, 
            IN_BALANCE, 
            INVOICE_NUM, 
            MANUAL_ABBREVIATION,
            MERCHANT_COPY,
            MERCHANT_ID, 
            NO_SIGNATURE_REQUIRED,
            NOT_APPROVED, 
            NOT_COMPLETED,
            OUT_OF_BALANCE,
            PIN_ENTRY_LEGAL,
            PRE_AUTH, 
            PRE_AUTH_COMPLETION,
            PROXIMITY_ABBREVIATION,
            PURCHASE, 
            RECORD_NUM,
            REPORT_DATE,
            RESPONSE_CODE,
            RETRIEVAL_REF_NUM,
            RETURN, 
            SAVINGS, 
            SEQUENCE,
            SETTLEMENT_ERROR,
            SETTLEMENT_REPORT,
            SIGNATURE_CAPTURED,
            STATISTICS_REPORT,
            SWIPE_ABBREVIATION,
            TAX,
            TERMINAL_ID,
            TERMINAL_TOTALS,
            THANK_YOU,
            TIP,  
            TOTAL, 
            TRN_REF_NUM,
            TRY_AGAIN,
            TTQ_CPR_LABEL,
            TTQ_CTQ_LABEL,
            TVR_TSI_LABEL,
            TRACE_NUM,
            UNKNOWN_CARDTYPE,
            VALIDATION_CODE,
            VERIFIED_BY_PIN,
            VOID_PURCHASE,  
            VOID_RETURN
        }

        /// <summary>
        /// Indexed by the integer value of the system language; SetOperatorMessageResource can
        /// replace only slot 0. Each entry is bound to a base name in this assembly, so its text
        /// comes from resources embedded alongside this class.
        /// </summary>
        static ResourceManager[] _operatorResource = new ResourceManager[3]
            { new ResourceManager("TELNOVO.PaymentTransactionEngine.MessageOperator_EN",  Assembly.GetExecutingAssembly()),
              new ResourceManager("TELNOVO.PaymentTransactionEngine.MessageOperator_FR",  Assembly.GetExecutingAssembly()),
              new ResourceManager("TELNOVO.PaymentTransactionEngine.MessageOperator_HE",  Assembly.GetExecutingAssembly()) };
        /// <summary>
        /// One PIN pad table per language slot, indexed by (int)PTxCore.Language;
        /// SetPINPadMessageResource can replace any slot.
        /// </summary>
        static ResourceManager[] _pinpadResource = new ResourceManager[3]
            { new ResourceManager("TELNOVO.PaymentTransactionEngine.MessagePINPad_EN",  Assembly.GetExecutingAssembly()),
              new ResourceManager("TELNOVO.PaymentTransactionEngine.MessagePINPad_FR",  Assembly.GetExecutingAssembly()),
              new ResourceManager("TELNOVO.PaymentTransactionEngine.MessagePINPad_HE",  Assembly.GetExecutingAssembly()) };
        /// <summary>
        /// Indexed the same way as the PIN pad tables: the table chosen for a language is the entry
        /// at that language's integer value, whatever base name that entry holds.
        /// </summary>
        static ResourceManager[] _receiptResource = new ResourceManager[3]
            { new ResourceManager("TELNOVO.PaymentTransactionEngine.MessageReceipt_EN",  Assembly.GetExecutingAssembly()),
              new ResourceManager("TELNOVO.PaymentTransactionEngine.MessageReceipt_FR",  Assembly.GetExecutingAssembly()),
              new ResourceManager("TELNOVO.PaymentTransactionEngine.MessageReceipt_EN",  Assembly.GetExecutingAssembly()) };

        /// <summary>
        /// Takes no language argument, so the choice is global: changing
        /// PTxCoreProperties.SystemLanguage changes the text every later call returns.
        /// </summary>
        public static string GetOperatorText(Message.OperatorMessageID id)
        {
            // Unlike the PIN pad and receipt getters, there is no Enum.IsDefined fallback here;
            // the cast value of SystemLanguage is used directly as the index. Example:
            // HOST_TIMEOUT becomes the key "HOST_TIMEOUT" in the table at that index.
            return _operatorResource[(int)PTxCoreProperties.SystemLanguage].GetString(id.ToString());
        }

        /// <summary>
        /// Replaces only the first operator slot; the other two keep the managers created in the
        /// field initializer. For lookups through slot 0 to find text, the new manager must hold
        /// keys named after the OperatorMessageID members.
        /// </summary>
        public static void SetOperatorMessageResource(System.Resources.ResourceManager operatorMessageResource)
        {
            _operatorResource[0] = operatorMessageResource;
        }

        /// <summary>
        /// The language comes from the caller on each call, so the PIN pad can show a different
        /// language from the operator text.
        /// </summary>
        public static string GetPINPadText(Message.PINPadMessageID id, PTxCore.Language language)
        {
            // Handles a language value cast from an integer that names no enum member. Example:
            // (PTxCore.Language)99 is not defined, so language becomes English and the English
            // slot serves the prompt.
            if (!Enum.IsDefined(typeof(PTxCore.Language), language))
                language = PTxCore.Language.English;
            // Example: ENTER_PIN with a defined language reads the key "ENTER_PIN" from the table
            // at that language's integer index; GetString returns null if that table lacks the
            // key.
            return _pinpadResource[(int)language].GetString(id.ToString());
        }

        /// <summary>
        /// Swaps the manager for one language slot; the language value is used directly as the
        /// index, with no Enum.IsDefined step like the one in the getters.
        /// </summary>
        public static void SetPINPadMessageResource(PTxCore.Language language, ResourceManager pinpadMessageResource)
        {
            _pinpadResource[(int)language] = pinpadMessageResource;
        }

        /// <summary>
        /// Same shape as GetPINPadText but reads from the receipt tables, so receipt and PIN pad
        /// text can be replaced independently of each other.
        /// </summary>
        public static string GetReceiptText(Message.ReceiptMessageID id, PTxCore.Language language)
        {
            // Same fallback as the PIN pad lookup: an undefined language value is replaced with
            // English before it is used as an index.
            if (!Enum.IsDefined(typeof(PTxCore.Language), language))
                language = PTxCore.Language.English;
            // The key is the ReceiptMessageID member name; for example, MERCHANT_COPY reads
            // "MERCHANT_COPY" from the chosen table.
            return _receiptResource[(int)language].GetString(id.ToString());
        }

        /// <summary>
        /// Replaces the receipt manager in one language slot, which affects every later
        /// GetReceiptText call for that language.
        /// </summary>
        public static void SetReceiptMessageResource(PTxCore.Language language, ResourceManager receiptMessageResource)
        {
            _receiptResource[(int)language] = receiptMessageResource;
        }
    }
}
