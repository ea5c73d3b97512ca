/*
 * Builds and parses messages made of a fixed 48-byte header followed by fields, each introduced by
 * a separator byte and a one-character identifier. Callers supply a table of FidFunction entries:
 * entry 0 handles the header, and the other entries are matched by identifier. Pack calls the pack
 * delegates in the order of a comma-separated list and stores the results in PackedFidFields, and
 * Assemble then turns that list into bytes. Unpack runs the other way, splitting a response into
 * PackedFidFields and handing each value to its unpack delegate. The list therefore holds whatever
 * the last of those two calls produced.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TELNOVO.PaymentTransactionEngine.HostDrivers
{
    public class HostEngineBase24
    {
        #region Delegates

        /// <summary>
        /// Returns the bytes for one field, or null to leave that field out of Pack's result.
        /// </summary>
        public delegate byte[] PackBase24FunctionDelegate();
        /// <summary>
        /// Receives the raw bytes of the header or of one field, and returns false to make Unpack
        /// stop and report failure.
        /// </summary>
        public delegate bool UnpackBase24FunctionDelegate(Byte[] FidValue);

        #endregion Delegates

        #region Constants

        /// <summary>
        /// Unpack rejects any response shorter than this and hands exactly this many leading bytes
        /// to the header handler.
        /// </summary>
        public const int HeaderSize = 48;

        private const int MaxFids = 40;

        /// <summary>
        /// The ASCII file separator starts a top-level field and the ASCII record separator starts
        /// a sub-field; Unpack also treats either byte as the end of the previous value.
        /// </summary>
        private const int FS = 0x1C;
        private const int RS = 0x1E;

        #endregion Constants

        #region Classes

        /// <summary>
        /// Pairs an identifier with its pack and unpack delegates; either delegate may be null, but
        /// the lookup methods throw when the one they need is missing.
        /// </summary>
        public class FidFunction
        {
            public string Fid;
            public PackBase24FunctionDelegate Pack;
            public UnpackBase24FunctionDelegate Unpack;

            #region FidFunction

            public FidFunction(string fid, PackBase24FunctionDelegate packFunction,
                UnpackBase24FunctionDelegate unpackFunction)
            {
                Fid = fid;
                Pack = packFunction;
                Unpack = unpackFunction;
            }

            #endregion FidFunction
        }

        /// <summary>
        /// One entry of PackedFidFields; Fid is one character for a field and two for a sub-field,
        /// and the second character is the one written after the separator.
        /// </summary>
        public class FidField
        {
            public string Fid;
            public byte[] FidValue;
            public bool SubFid;

            #region FidField

            public FidField()
            {
            }

            public FidField(string fid, byte[] fidValue, bool subFid)
            {
                Fid = fid;
                FidValue = fidValue;
                SubFid = subFid;
            }

            #endregion FidField
        }

        #endregion Classes

        /// <summary>
        /// Entry 0 is the header handler and is never matched by identifier; lookups scan from
        /// entry 1 and take the first match.
        /// </summary>
        private FidFunction[] _fidFunctions;
        public List<FidField> PackedFidFields = new List<FidField>();

        public HostEngineBase24(FidFunction[] fidFunctions)
        {
            _fidFunctions = fidFunctions;
        }

        /// <summary>
        /// Example: "A,B.12" yields HEADER, A, B with a null value, then B1 and B2 marked as
        /// sub-fields; the null entry later makes Assemble write the separator and B with no data,
        /// so the sub-fields follow it.
        /// </summary>
        public void Pack(string fidList)
        {
            PackedFidFields.Clear();

            // The header is packed before the null and empty checks, so even a null list leaves
            // one HEADER entry.
            byte[] headerBytes = _fidFunctions[0].Pack();

            PackedFidFields.Add(new FidField("HEADER", headerBytes, false));

            if (fidList == null)
                return;

            if (fidList.Length > 0)
            {
                string[] fids = fidList.Split(',');

                foreach (string fid in fids)
                {
                    // All text after the first dot is joined, so "B.12" and "B.1.2" both give
                    // sub-field characters 1 and 2.
                    string[] subFids = fid.Split('.');
                    if (subFids.Length == 1)
                    {
                        // A missing handler throws rather than being skipped, while a null result
                        // just drops the field.
                        byte[] packed = _fidFunctions[FindFidPackFunction(fid)].Pack();
                        if (packed != null)
                            PackedFidFields.Add(new FidField(fid, packed, false));
                    }
                    else if (subFids.Length > 1)
                    {
                        // The parent entry carries no value and is added even when every sub-field
                        // packs to null.
                        PackedFidFields.Add(new FidField(fid, null, false));
                        string subChars = String.Join("", subFids, 1, subFids.Length - 1);
                        for (int j = 0; j < subChars.Length; j++)
                        {
                            string subFid = subFids[0] + subChars[j];
                            byte[] packed = _fidFunctions[FindFidPackFunction(subFid)].Pack();
                            if (packed != null)
                                PackedFidFields.Add(new FidField(subFid, packed, true));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes entries in list order: the header with no separator, a field as FS plus its first
        /// character, and a sub-field as RS plus its second character, each followed by its value
        /// when that value is not null.
        /// </summary>
        public byte[] Assemble()
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                foreach (FidField packedFid in PackedFidFields)
                {
                    if (packedFid.Fid == "HEADER")
                    {
                    }
                    else
                    {
                        if (!packedFid.SubFid)
                        {
                            ms.WriteByte(FS);
                            ms.WriteByte((byte) packedFid.Fid[0]);
                        }
                        else
                        {
                            ms.WriteByte(RS);
                            ms.WriteByte((byte) packedFid.Fid[1]);
                        }
                    }
                    if (packedFid.FidValue != null)
                        ms.Write(packedFid.FidValue, 0, packedFid.FidValue.Length);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The list is cleared before validation, so a false result leaves only the fields read up
        /// to the failure.
        /// </summary>
        public bool Unpack(byte[] hostResponse)
        {
            PackedFidFields.Clear();

            if (hostResponse == null || hostResponse.Length < HeaderSize)
                return false;

            byte[] headerBytes = new byte[HeaderSize];
            Array.Copy(hostResponse, headerBytes, HeaderSize);

            int hostResponseIndex = HeaderSize;

            // The header handler runs before any field is read, so its rejection stops parsing at
            // once.
            if (!_fidFunctions[0].Unpack(headerBytes))
                return false;

            // Holds the last top-level identifier, so a sub-field after FS 'B' and RS '1' is named
            // "B1"; an RS before any FS gives a one-character name.
            string fidStack = "";

            while (hostResponseIndex < hostResponse.Length)
            {
                FidField ff = new FidField();
                ff.SubFid = false;

                // A separator that is the final byte ends the loop, and the method still returns
                // true.
                byte sep = hostResponse[hostResponseIndex++];
                if (hostResponseIndex >= hostResponse.Length)
                    break;

                if (sep == FS)
                {
                    ff.Fid = ((char) hostResponse[hostResponseIndex++]).ToString();
                    fidStack = ff.Fid;
                }
                else if (sep == RS)
                {
                    ff.SubFid = true;
                    ff.Fid = fidStack + ((char) hostResponse[hostResponseIndex++]).ToString();
                }
                else
                    return false;

                // The value runs up to the next FS or RS byte or the end of the response, so a
                // value cannot contain either byte; it is empty when two separators meet.
                int k = hostResponseIndex;
                while (k < hostResponse.Length && hostResponse[k] != FS && hostResponse[k] != RS)
                    k++;

                int length = k - hostResponseIndex;
                ff.FidValue = new byte[length];
                Array.Copy(hostResponse, hostResponseIndex, ff.FidValue, 0, length);
                hostResponseIndex += length;

                // Each field is added before its handler runs, so the failing field is still in
                // the list when false is returned.
                PackedFidFields.Add(ff);

                if (!_fidFunctions[FindFidUnpackFunction(ff.Fid)].Unpack(ff.FidValue))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Throws PTxCoreException when no entry from 1 onward matches or the matching entry has no
        /// pack delegate; the header entry is never returned.
        /// </summary>
        private int FindFidPackFunction(string fid)
        {
            for (int i = 1; i < _fidFunctions.Length; i++)
            {
                if (_fidFunctions[i].Fid == fid)
                {
                    if (_fidFunctions[i].Pack == null)
                        throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.MISSING_BASE24_FID_HANDLER) + ": Pack Fid " + fid);

                    return i;
                }
            }
            throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.MISSING_BASE24_FID_HANDLER) + ": Pack Fid " + fid);
        }

        /// <summary>
        /// Does the same search as FindFidPackFunction but for unpack delegates; Unpack uses it for
        /// every field and sub-field.
        /// </summary>
        private int FindFidUnpackFunction(string fid)
        {
            for (int i = 1; i < _fidFunctions.Length; i++)
            {
                if (_fidFunctions[i].Fid == fid)
                {
                    if (_fidFunctions[i].Unpack == null)
                        throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.MISSING_BASE24_FID_HANDLER) + ": Unpack Fid " + fid);

                    return i;
                }
            }
            throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.MISSING_BASE24_FID_HANDLER) + ": Unpack Fid " + fid);
        }

        /// <summary>
        /// Works in place on an assembled or received message, at offset 39 inside the 48-byte
        /// header; the array must be at least 40 bytes long.
        /// </summary>
        public void SetMessageSubType(byte[] hostMessage, byte messageSubType)
        {
            hostMessage[39] = messageSubType;
        }

        public byte GetMessageSubType(byte[] hostMessage)
        {
            return hostMessage[39];
        }

        /// <summary>
        /// Copies the first three bytes of responseCode into offsets 45 to 47, the last bytes of
        /// the header.
        /// </summary>
        public void SetResponseCode(byte[] hostMessage, byte[] responseCode)
        {
            Array.Copy(responseCode, 0, hostMessage, 45, 3);
        }

        /// <summary>
        /// Builds one field's bytes directly, outside PackedFidFields; data is written as ASCII
        /// with one byte per character, so the byte count matches data.Length.
        /// </summary>
        public byte[] BuildFid(char fid, string data)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                ms.WriteByte(FS);
                ms.WriteByte((byte) fid);
                ms.Write(Encoding.ASCII.GetBytes(data), 0, data.Length);
                return ms.ToArray();
            }
        }

        public byte[] BuildSubFid(char subFid, string data)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                ms.WriteByte(RS);
                ms.WriteByte((byte) subFid);
                ms.Write(Encoding.ASCII.GetBytes(data), 0, data.Length);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Uses the same layout as the string overload but copies the raw bytes unchanged.
        /// </summary>
        public byte[] BuildSubFid(char subFid, byte[] data)
        {
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                ms.Write(new byte[2] {RS, (byte) subFid}, 0, 2);
                ms.Write(data, 0, data.Length);
                return ms.ToArray();
            }
        }
    }
}
