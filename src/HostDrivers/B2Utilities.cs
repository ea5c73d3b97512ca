/*
 * Provides two helpers used by host drivers. WrappedInt is a counter that keeps its value inside a
 * fixed range by replacing any out-of-range value with a chosen fallback. StringList is a
 * fixed-size table of string fields addressed from 1. It can be filled one field at a time or by
 * splitting a single delimited string. It can be read back as text, bytes or numbers, or joined
 * into one delimited string or byte array.
 */
using System;
using System.Text;

using static TELNOVO.PaymentTransactionEngine.PTxCore;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers {
    /// <summary>
    /// Any value assigned to Val, including the initial one, passes through the same range check in
    /// the setter.
    /// </summary>
    public class WrappedInt {
        private int _curr;
        private int _min;
        /// <summary>
        /// Replacement used when an assigned value is below _min; Initialize keeps it inside [_min,
        /// _max].
        /// </summary>
        private int _minNext;
        private int _max;
        /// <summary>
        /// Replacement used when an assigned value is above _max; it falls back to _min when the
        /// requested value lies outside the range.
        /// </summary>
        private int _maxNext;

        public WrappedInt(int minValue, int maxValue) {
            // Both fallbacks are the minimum, so this counter wraps. For example, WrappedInt(1,
            // 9999) with Val = 10000 gives 1.
            Initialize(minValue, maxValue, minValue, minValue, minValue);
        }

        public WrappedInt(int minValue, int maxValue, int initValue) {
            Initialize(minValue, maxValue, minValue, minValue, initValue);
        }

        public WrappedInt(int minValue, int maxValue, int minNext, int maxNext) {
            Initialize(minValue, maxValue, minNext, maxNext, minValue);
        }

        public WrappedInt(int minValue, int maxValue, int minNext, int maxNext, int initValue) {
            Initialize(minValue, maxValue, minNext, maxNext, initValue);
        }

        private void Initialize(int minValue, int maxValue, int minNext, int maxNext, int initValue) {
            _min = minValue;
            _max = maxValue;

            // Clamping both fallbacks into range means one assignment always lands inside [_min,
            // _max]. The below-min branch yields _minNext, which can never also trip the above-max
            // check.
            if (minNext < _min || minNext > _max)
                _minNext = _min;
            else
                _minNext = minNext;

            if (maxNext < _min || maxNext > _max)
                _maxNext = _min;
            else
                _maxNext = maxNext;

            // Goes through the setter, so an out-of-range initValue is replaced too.
            Val = initValue;
        }

        public int Val {
            get { return _curr; }
            // With WrappedInt(1, 9999, 1, 9999), assigning 10000 clamps to 9999 rather than
            // wrapping to 1.
            set {
                _curr = value;

                if (_curr < _min)
                    _curr = _minNext;
                if (_curr > _max)
                    _curr = _maxNext;
            }
        }
    }

    /// <summary>
    /// Indexes given to Set, Get and Clear are 1-based and map to array slot i - 1. An index of 0
    /// or above the size throws IndexOutOfRangeException.
    /// </summary>
    public class StringList {
        private int _maxDataElements;
        private string[] _dataList = null;

        public StringList(int dataElements) {
            _maxDataElements = dataElements;
            _dataList = new string[_maxDataElements];
            // Starts every slot as an empty string rather than null, so Get and the joins never
            // meet a null from construction.
            Clear(1);
        }

        /// <summary>
        /// Resets slots from firstElement to the end; earlier slots keep their values. With 5
        /// slots, Clear(3) empties slots 3, 4 and 5.
        /// </summary>
        public void Clear(int firstElement = 1) {
            for (int i = firstElement - 1; i < _maxDataElements; i++)
                _dataList[i] = "";
        }

        public void Set(int i, short dataElement) {
            Set(i, dataElement.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void Set(int i, int dataElement) {
            Set(i, dataElement.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void Set(int i, long dataElement) {
            Set(i, dataElement.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void Set(int i, char dataElement) {
            Set(i, dataElement.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void Set(int i, char[] dataElement) {
            Set(i, new string(dataElement));
        }

        public void Set(int i, byte dataElement) {
            Set(i, dataElement.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public void Set(int i, byte[] dataElement) {
            // Decodes with the platform default encoding, while GetByteArray encodes back with
            // ASCII.
            Set(i, System.Text.Encoding.Default.GetString(dataElement));
        }

        public void Set(int i, string dataElement) {
            _dataList[i - 1] = dataElement;
        }

        public string Get(int i) {
            return _dataList[i - 1];
        }

        /// <summary>
        /// The character position is 1-based. A position outside the field, including any position
        /// in an empty field, yields 0x00 instead of throwing.
        /// </summary>
        public byte GetByte(int i, int character = 1) {
            byte[] b = GetByteArray(i);
            if (character >= 1 && character <= b.Length)
                return b[character - 1];
            else
                return 0x00;
        }

        public byte[] GetByteArray(int i) {
            // ASCII encoding replaces each non-ASCII character with '?', so the byte count always
            // equals the string length.
            return System.Text.Encoding.ASCII.GetBytes(Get(i));
        }

        public char GetChar(int i, int character = 1) {
            char[] c = GetCharArray(i);
            if (character >= 1 && character <= c.Length)
                return c[character - 1];
            else
                return (char)0x00;
        }

        public char[] GetCharArray(int i) {
            return Get(i).ToCharArray();
        }

        public int GetInt(int i) {
            // Narrows the long from GetNum with an explicit cast.
            return (int)GetNum(i);
        }

        /// <summary>
        /// An empty or non-numeric field makes Convert.ToInt64 throw. The exception is rethrown as
        /// a PTxCoreException whose message keeps the original text and whose second argument
        /// carries the original exception type name.
        /// </summary>
        public long GetNum(int i) {
            try {
                return Convert.ToInt64(Get(i), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex) {
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.TRANSACTION_ERROR) + " (StringList Encountered Non-Numeric Data): " + ex.Message, ex.GetType().Name);
            }
        }

        public byte[] GetDataElementByteArray(string separator = "", bool trailingSeparator = false){
            return System.Text.Encoding.ASCII.GetBytes(GetDataElementString(separator, trailingSeparator));
        }

        public char[] GetDataElementCharArray(string separator = "", bool trailingSeparator = false) {
            return GetDataElementString(separator, trailingSeparator).ToCharArray();
        }

        /// <summary>
        /// Appends a separator after every slot, including empty ones, then removes the last
        /// separator unless trailingSeparator is set. Slots "A", "" and "C" with "," give "A,,C,",
        /// which becomes "A,,C".
        /// </summary>
        public string GetDataElementString(string separator = "", bool trailingSeparator = false) {
            string s = "";
            for (int i = 0; i < _maxDataElements; i++)
                s += _dataList[i] + separator;
            if (!trailingSeparator) {
                if (separator.Length > 0 && s.Length > 0)
                    s = s.Substring(0, s.Length - separator.Length);
            }
            return s;
        }

        public int SetDataElements(char[] dataElement, string separator = ",", bool trim = true, int startElement = 1, bool clear = true) {
            return SetDataElementString(new string(dataElement), separator, trim, startElement, clear);
        }

        public int SetDataElements(byte[] dataElement, string separator = ",", bool trim = true, int startElement = 1, bool clear = true) {
            return SetDataElementString(System.Text.Encoding.Default.GetString(dataElement), separator, trim, startElement, clear);
        }

        public int SetDataElements(string dataElement, string separator = ",", bool trim = true, int startElement = 1, bool clear = true) {
            return SetDataElementString(dataElement, separator, trim, startElement, clear);
        }

        /// <summary>
        /// Each character of separator is its own delimiter. An empty separator makes Split use
        /// whitespace. The split count is capped at the number of remaining slots, so the last slot
        /// takes the unsplit rest. With 3 slots and startElement 1, "a, b,c,d" gives "a", "b" and
        /// "c,d".
        /// </summary>
        public int SetDataElementString(string dataElement, string separator = ",", bool trim = true, int startElement = 1, bool clear = true) {
            // When clear is false, slots beyond the pieces written keep their earlier contents.
            if (clear)
                Clear(startElement);

            string[] s = dataElement.Split(separator.ToCharArray(), _maxDataElements - startElement + 1);
            for (int i = 0; i < s.Length; i++) {
                if (trim)
                    _dataList[i + startElement - 1] = s[i].Trim();
                else
                    _dataList[i + startElement - 1] = s[i];
            }

            // Returns the number of pieces stored, which is at most the number of slots from
            // startElement to the end.
            return s.Length;
        }
    }
}
