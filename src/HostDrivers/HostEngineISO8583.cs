/*
 * Builds and parses ISO 8583 messages made of a header, a primary bitmap, an optional secondary
 * bitmap and up to 128 data fields. Each field number indexes a BitMapFunction whose delegates
 * create or measure that field, and entry 0 handles the header. Pack fills PackedFields and both
 * bitmaps from a requested bitmap, and Assemble writes them out. Unpack refills the same state
 * from a received message, so each call replaces what the previous one left. Bitmaps are written
 * either as 8 raw bytes or as 16 ASCII hex characters, depending on the chosen format.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers
{
    public class HostEngineISO8583
    {
        #region Classes

        /// <summary>
        /// Entry i of the table serves field i; entries may be null for fields never used, but Pack
        /// or Unpack throws if a flagged field has no delegate.
        /// </summary>
        public class BitMapFunction
        {
            public PackISO8583FunctionDelegate Pack;
            public UnpackISO8583FunctionDelegate Unpack;

            public BitMapFunction(PackISO8583FunctionDelegate packFunction, UnpackISO8583FunctionDelegate unpackFunction)
            {
                Pack = packFunction;
                Unpack = unpackFunction;
            }
        }

        #endregion Classes

        #region Enums

        public enum BitMapFormat
        {
            Binary = 0,
            Ascii = 1
        };

        #endregion Enums

        private const int MaxISO8583Fields = 128;

        private BitMapFunction[] _bitMapFunctions;
        private BitMapFormat _bitMapFormat;
        private byte[] _primaryBitmap = new byte[8];
        private byte[] _secondaryBitmap = new byte[8];

        /// <summary>
        /// Index 0 holds the header and indexes 1 to 128 hold the fields, so the array has 129
        /// slots.
        /// </summary>
        public byte[][] PackedFields = new byte[MaxISO8583Fields + 1][];

        public HostEngineISO8583(BitMapFormat bitMapFormat, BitMapFunction[] bitMapFunctions)
        {
            _bitMapFunctions = bitMapFunctions;
            _bitMapFormat = bitMapFormat;
        }

        /// <summary>
        /// The requested bitmap only picks which delegates run; the bitmaps actually sent are
        /// rebuilt from the fields that packed to non-empty values, so a field that returns null or
        /// no bytes is dropped from both.
        /// </summary>
        public void Pack(string bitMap)
        {
            Array.Clear(PackedFields, 0, PackedFields.Length);
            Array.Clear(_primaryBitmap, 0, _primaryBitmap.Length);
            Array.Clear(_secondaryBitmap, 0, _secondaryBitmap.Length);

            PackedFields[0] = _bitMapFunctions[0].Pack();

            byte[] ba = B2Utilities.StringToHexArray(bitMap);

            for (int i = 1; i <= MaxISO8583Fields; i++)
            {
                // The loop stops at the end of the supplied bytes, so an 8-byte array only
                // examines bits 1 to 64.
                if (i > ba.Length * 8)
                    return;

                // Bit 1 is 0x80 of byte 0 and bit 9 is 0x80 of byte 1.
                if ((ba[(i - 1)/8] & (byte) (0x80 >> ((i - 1)%8))) > 0)
                {
                    if (_bitMapFunctions[i] == null || _bitMapFunctions[i].Pack == null)
                        throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.MISSING_ISO8583_HANDLER) + ": Pack Bit " + i);

                    PackedFields[i] = _bitMapFunctions[i].Pack();

                    if (PackedFields[i] != null && PackedFields[i].Length > 0)
                    {
                        // Any field above 64 also sets bit 1 of the primary bitmap, which flags
                        // that a secondary bitmap follows.
                        if (i <= 64)
                            SetBitMapField(_primaryBitmap, i);
                        else
                        {
                            SetBitMapField(_primaryBitmap, 1);
                            SetBitMapField(_secondaryBitmap, i);
                        }
                    }
                    
                }
            }
        }

        /// <summary>
        /// Fields are written in ascending number after the bitmaps; Pack must have run first so
        /// that PackedFields[0] is set.
        /// </summary>
        public byte[] Assemble()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(PackedFields[0], 0, PackedFields[0].Length);

                if (_bitMapFormat == BitMapFormat.Binary)
                    ms.Write(_primaryBitmap, 0, 8);
                else
                    ms.Write(Encoding.ASCII.GetBytes(B2Utilities.HexArrayToString(_primaryBitmap, 0, 8)), 0, 16);

                // The secondary bitmap is written only when bit 1, the 0x80 bit of the first byte,
                // is set.
                if ((_primaryBitmap[0] & 0x80) > 0)
                {
                    if (_bitMapFormat == BitMapFormat.Binary)
                        ms.Write(_secondaryBitmap, 0, 8);
                    else
                        ms.Write(Encoding.ASCII.GetBytes(B2Utilities.HexArrayToString(_secondaryBitmap, 0, 8)), 0, 16);
                }

                for (int i = 1; i <= MaxISO8583Fields; i++)
                    if (PackedFields[i] != null && PackedFields[i].Length > 0)
                        ms.Write(PackedFields[i], 0, PackedFields[i].Length);

                return ms.ToArray();
            }
        }

        public bool Unpack(byte[] hostResponse)
        {
            Array.Clear(PackedFields, 0, PackedFields.Length);
            Array.Clear(_primaryBitmap, 0, _primaryBitmap.Length);
            Array.Clear(_secondaryBitmap, 0, _secondaryBitmap.Length);

            // The header delegate returns how many bytes the header takes from offset 0; each
            // field delegate likewise returns its length from the current offset, and the caller
            // copies those bytes and moves past them.
            int x = _bitMapFunctions[0].Unpack(hostResponse, 0);
            PackedFields[0] = new byte[x];
            Array.Copy(hostResponse, 0, PackedFields[0], 0, x);
            int i = x;
            bool doSecondaryBitmap = false;

            if (_bitMapFormat == BitMapFormat.Binary)
            {
                Array.Copy(hostResponse, i, _primaryBitmap, 0, 8);
                i += 8;
            }
            else
            {
                // In ASCII format the whole response is decoded, and the 16 characters starting at
                // the current offset are converted into the 8 bitmap bytes.
                string bitMapAscii = Encoding.ASCII.GetString(hostResponse).Substring(i, 16);
                Array.Copy(B2Utilities.StringToHexArray(bitMapAscii), 0, _primaryBitmap, 0, 8);
                i += 16;
            }

            if ((_primaryBitmap[0] & 0x80) > 0)
            {
                if (_bitMapFormat == BitMapFormat.Binary)
                {
                    Array.Copy(hostResponse, i, _secondaryBitmap, 0, 8);
                    i += 8;
                }
                else
                {
                    string bitMapAscii = Encoding.ASCII.GetString(hostResponse).Substring(i, 16);
                    Array.Copy(B2Utilities.StringToHexArray(bitMapAscii), 0, _secondaryBitmap, 0, 8);
                    i += 16;               
                }
                doSecondaryBitmap = true;
            }

            // Starts at bit 2 because bit 1 only signals the secondary bitmap and carries no data
            // here.
            for (int j = 2; j <= 64; j++)
            {
                if ((_primaryBitmap[(j - 1)/8] & (byte) (0x80 >> ((j - 1)%8))) > 0)
                {
                    // A flagged field needs at least one byte left.
                    if (i >= hostResponse.Length)
                        return false;

                    if (_bitMapFunctions[j] == null || _bitMapFunctions[j].Unpack == null)
                        throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.MISSING_ISO8583_HANDLER) + ": Unpack Bit " + j);

                    // Example: if the delegate returns 6 at offset 40, bytes 40 to 45 become the
                    // field and the next field starts at 46.
                    x = _bitMapFunctions[j].Unpack(hostResponse, i);
                    PackedFields[j] = new byte[x];
                    Array.Copy(hostResponse, i, PackedFields[j], 0, x);
                    i += x;
                }
            }

            if (doSecondaryBitmap)
            {
                // j runs 1..64, covering bits 65..128.
                for (int j = 1; j <= 64; j++)
                {
                    if ((_secondaryBitmap[(j - 1) / 8] & (byte)(0x80 >> ((j - 1) % 8))) > 0)
                    {
                        if (i >= hostResponse.Length)
                            return false;

                        if (_bitMapFunctions[64 + j] == null || _bitMapFunctions[64 + j].Unpack == null)
                            throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.MISSING_ISO8583_HANDLER) + ": Unpack Bit " + Convert.ToString(64 + j, CultureInfo.InvariantCulture));

                        x = _bitMapFunctions[64 + j].Unpack(hostResponse, i);
                        PackedFields[64 + j] = new byte[x];
                        Array.Copy(hostResponse, i, PackedFields[64 + j], 0, x);
                        i += x;
                    }
                }
            }

            return true;
        }

        public void SetBitMapField(byte[] bitMap, int bitMapNumber)
        {

            // Maps 65 to 128 onto 1 to 64 for the secondary bitmap; for example, 70 becomes 6,
            // which is byte 0 with mask 0x80 >> 5 = 0x04.
            if (bitMapNumber > 64)
                bitMapNumber = (bitMapNumber - 1) % 64 + 1;

            bitMap[(bitMapNumber - 1)/8] |= (byte) (0x80 >> ((bitMapNumber - 1)%8));
        }

        public delegate byte[] PackISO8583FunctionDelegate();

        /// <summary>
        /// Returns the length of the element that starts at HostResponseIndex, not the element
        /// itself.
        /// </summary>
        public delegate int UnpackISO8583FunctionDelegate(byte[] HostResponse, int HostResponseIndex);
    }
}
