/*
 * Carries the details of a host condition that needs the caller's choice (duplicate transaction,
 * partial authorization, CVV error or AVS error) to an event handler, and carries the answer back
 * in AllowTxn. The four data properties get their values only from the four-argument constructor,
 * because their setters discard what is assigned. AllowTxn starts false, so a handler that does
 * nothing declines the transaction.
 */
using System;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers
{
    public class HostDriverCallbackEventArgs : EventArgs
    {
        public enum CallbackType
        {
            DuplicateTxn,
            PartialAuth,
            CvvError,
            AvsError,
        };

        private HostDriverCallbackEventArgs.CallbackType _callbackType;
        private String _maskedPan;
        private PTxCore.CardBrand _cardBrand;
        private Int32 _authAmount;
        private bool _allowTxn;

        public HostDriverCallbackEventArgs.CallbackType Callback
        {
            get
            {
                return _callbackType;
            }

            set
            {
            }
        }

        public String MaskedPan
        {
            get
            {
                return _maskedPan;
            }

            set
            {
            }
        }

        public PTxCore.CardBrand CardBrand
        {
            get
            {
                return _cardBrand;
            }

            set
            {
            }
        }

        public Int32 AuthAmount
        {
            get
            {
                return _authAmount;
            }

            set
            {
            }
        }

        public Boolean AllowTxn
        {
            get
            {
                return _allowTxn;
            }

            set
            {
                _allowTxn = value;
            }
        }

        /// <summary>
        /// Leaves every field at its default: DuplicateTxn, a null masked PAN, zero amount and
        /// AllowTxn false.
        /// </summary>
        public HostDriverCallbackEventArgs() { }

        public HostDriverCallbackEventArgs(HostDriverCallbackEventArgs.CallbackType callbackType, String maskedPan, PTxCore.CardBrand cardBrand, Int32 authAmount)
        {
            _callbackType = callbackType;
            _maskedPan = maskedPan;
            _cardBrand = cardBrand;
            _authAmount = authAmount;
            _allowTxn = false;
        }
    }
}
