/*
 * Masks cardholder data for display and logging: PANs, magnetic track 1 and track 2 strings, and
 * CVV digits. Each method returns null or empty input unchanged and otherwise overwrites sensitive
 * characters with asterisks, keeping as many leading and trailing PAN digits as the two constants
 * say.
 */
using System;
using System.Text;

namespace TELNOVO.PaymentTransactionEngine
{
    public static class PciDss
    {
        private const int MaskStartingChars = 6;
        private const int MaskEndingChars = 4;

        /// <summary>
        /// For a 16-digit PAN the loop adds 16 - 6 - 4 = 6 stars, giving the first six digits, six
        /// stars and the last four.
        /// </summary>
        public static string MaskPan(string pan)
        {
            if (pan == null || pan.Length == 0)
                return pan;

            string s = "";
            for (int i = 0; i < (pan.Length - MaskStartingChars - MaskEndingChars); i++)
            {
                s += '*';
            }
            return pan.Substring(0, MaskStartingChars) + s + pan.Substring(pan.Length - MaskEndingChars);
        }

        /// <summary>
        /// Keeps only the last four characters; a 16-digit PAN becomes 12 stars followed by its
        /// last four digits.
        /// </summary>
        public static string MaskPanCustomer(string pan)
        {
            if (pan == null || pan.Length == 0)
                return pan;

            string s = "";
            for (int i = 0; i < (pan.Length - MaskEndingChars); i++)
            {
                s += '*';
            }
            return s + pan.Substring(pan.Length - MaskEndingChars);
        }

        public static string MaskTrack1(string track1Data)
        {
            if (track1Data == null || track1Data.Length == 0)
                return track1Data;
            
            //Strip off begin/end sentinels.  Should not be there, but some readers return them.
            if (track1Data[0] == '%')
                track1Data = track1Data.Substring(1).Split('?')[0];

            byte[] track1 = System.Text.Encoding.ASCII.GetBytes(track1Data);
            
            int sepIndex1 = track1Data.IndexOf('^');
            if (sepIndex1 < 0)    // Not found
                return track1Data;
            
            // Starting at index 7 keeps the format code at index 0 and the first six PAN digits;
            // the four digits before the first caret also stay visible.
            for (int i = 7; i < sepIndex1 - MaskEndingChars; i++)
                track1[i] = (byte)'*';
            
            int sepIndex2 = track1Data.LastIndexOf('^');
            if (sepIndex2 < 0)    // Not found
                return System.Text.Encoding.ASCII.GetString(track1);

            // Past the last caret, seven characters (expiry date and service code) stay visible
            // and the discretionary data after them is masked.
            for (int i = sepIndex2 + 8; i < track1Data.Length; i++)
                track1[i] = (byte)'*';

            return System.Text.Encoding.ASCII.GetString(track1);
        }

        public static string MaskTrack2(string track2Data)
        {
            if (track2Data == null || track2Data.Length == 0)
                return track2Data;

            //Strip off begin/end sentinels.  Should not be there, but some readers return them.
            if (track2Data[0] == ';')
                track2Data = track2Data.Substring(1).Split('?')[0];

            byte[] track2 = System.Text.Encoding.ASCII.GetBytes(track2Data);
            
            int sepIndex = track2Data.IndexOf('=');
            if (sepIndex < 0)    // Not found
                sepIndex = track2Data.IndexOf('D');      // No separator, but EMV card using discretionary data to store CVV encrypted with EMV chip.
            if (sepIndex < 0)    // Not found
                return track2Data;
            
            // With the separator at index 16, indices 6 to 11 become stars and 12 to 15 stay;
            // after it, 17 to 23 stay and 24 onward are masked.
            for (int i = MaskStartingChars; i < sepIndex - MaskEndingChars; i++)
                track2[i] = (byte)'*';
            
            for (int i = sepIndex + 8; i < track2Data.Length; i++)
                track2[i] = (byte)'*';

            return System.Text.Encoding.ASCII.GetString(track2);
        }

        public static string MaskCvvDigits(string cvvDigits)
        {
            if (cvvDigits == null || cvvDigits.Length == 0)
                return cvvDigits;

            // Replaces every digit, so only the length remains visible.
            return new string('*', cvvDigits.Length);
        }
    }
}
