using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections;

namespace TELNOVO.PaymentTransactionEngine {
    /// <summary>
    /// <para>
    /// This has a collection of utility functions that are all purpose
    /// to the payment processing.  These are available to both the POS 
    /// and/or the PINPad library.
    /// </para>
    /// </summary>
    public static class B2Utilities {
        /// <summary>
        /// Converts and returns a <code>byte array</code> representing the
        /// <code>string</code> data passed in.
        /// </summary>
        /// <param name="data">String with hex data.</param>
        /// <returns>A byte array with the hex values.</returns>
        public static Byte[] StringToHexArray(string data) {
            // If string is empty return empty array
            if (data == null || data.Length == 0)
                return new byte[0];
            // Verify string has only hex characters
            if (!Regex.IsMatch(data, @"^[A-Fa-f0-9]*$")) throw new PTxCoreException("Invalid Hex Data in StringToHexArray");
            // Odd-length input gets a trailing '0', so "ABC" becomes bytes 0xAB, 0xC0.
            int j = 0;
            int k = 0;

            if (data.Length % 2 != 0) data += "0";

	        Byte[] bytes = new Byte[data.Length / 2];
	        // Indexed by character code minus 48 ('0'), so '0' to '9' map to 0 to 9 and 'A' (index
	        // 17) to 'F' map to 10 to 15; the zero entries cover the punctuation between '9' and
	        // 'A'.
	        Byte[] toValue = {0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 
                                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F};

            while(j < data.Length)
            {
                // Upper-casing first means lower-case hex uses the same table; the regex check
                // above keeps every index within the table.
                bytes[k] = (byte)((toValue[Char.ToUpper(data[j], CultureInfo.InvariantCulture)-48] << 4) | (toValue[Char.ToUpper(data[j+1], CultureInfo.InvariantCulture)-48]));
                k++;
                j += 2;
	        }
	        return bytes;
        }

    /// <summary>
    /// Converts and returns a <code>string</code> representing the
    /// <code>byte array</code> data passed in.
    /// </summary>
    /// <param name="data">Byte array with data.</param>
    /// <returns>String of the hex bytes.</returns>
    public static string HexArrayToString(byte[] data) {
        // Throws NullReferenceException on null, unlike the overload it calls, which returns null.
        return HexArrayToString(data, 0, data.Length);
    }

    /// <summary>
    /// Converts and returns a <code>string</code> representing the
    /// <code>byte array</code> data passed in.
    /// </summary>
    /// <param name="data">Byte array with data.</param>
    /// <param name="dataOffset">Starting point to process the byte array.</param>
    /// <param name="dataLength">How many elements in the byte array to process.</param>
    /// <returns>String of the hex bytes.</returns>
    public static string HexArrayToString(byte[] data, int dataOffset, int dataLength) {
        if (data == null) return null;

        // dataLength is clamped only to the array length, not to the remaining length after
        // dataOffset, so a nonzero offset can run past the end.
        if (data.Length < dataLength) dataLength = data.Length;

        StringBuilder sb = new StringBuilder();
        for (int index = 0; index < dataLength; ++index)
            sb.Append(data[dataOffset + index].ToString("X2"));
        return sb.ToString();
    }

    /// <summary>
    /// Returns a string representing the <code>and</code> of
    /// the two input strings.
    /// </summary>
    /// <param name="input1">String of hex data</param>
    /// <param name="input2">String of hex data</param>
    /// <param name="length">Result length</param>
    /// <returns>Hex value of the and</returns>
    public static string BinaryAnd(string input1, string input2, int length) {
        // Operands are converted to bytes and combined bit by bit; length is in bits and is
        // truncated to whole bytes, e.g. 64 gives 8 bytes.
        if (input1 == null || input2 == null) throw new ArgumentException();

        BitArray operator1 = new BitArray(StringToHexArray(input1));
        BitArray operator2 = new BitArray(StringToHexArray(input2));
        // BitArray.And requires both operands to have the same length, so the two hex strings must
        // convert to the same number of bytes.
        operator1.And(operator2);
        byte[] result = new byte[length / 8];
        // CopyTo throws when the result buffer is smaller than the bit array.
        operator1.CopyTo(result, 0);
        return HexArrayToString(result, 0, result.Length);
    }

    /// <summary>
    /// Returns a string representing the <code>xor</code> of
    /// the two input strings.
    /// </summary>
    /// <param name="input1">String of hex data</param>
    /// <param name="input2">String of hex data</param>
    /// <param name="length">Result length</param>
    /// <returns>Hex value of the xor</returns>
    public static string BinaryXor(string input1, string input2, int length) {
        // Same rules as BinaryAnd: equal operand lengths, and length given in bits and rounded
        // down to whole bytes.
        if (input1 == null || input2 == null) throw new ArgumentException();

        BitArray operator1 = new BitArray(StringToHexArray(input1));
        BitArray operator2 = new BitArray(StringToHexArray(input2));
        operator1.Xor(operator2);
        byte[] result = new byte[length / 8];
        operator1.CopyTo(result, 0);
        return HexArrayToString(result, 0, result.Length);
    }

    /// <summary>
    /// Returns whether a bit is set in a specified field.
    /// This is used by ISO8583 and XML message parsing.
    /// </summary>
    /// <param name="field">bit array with values to test</param>
    /// <param name="length">Length to test</param>
    /// <returns>bool value whether the bit is set in the array</returns>
    public static bool IfBitsSet(BitArray field, int length) {
        // Reports whether any of the first length bits is set; an array shorter than length counts
        // as not set.
        if (field == null || field.Length < length) return false;

        int i = 0;
        while (i < length)
            if (field[i++]) return true;
        return false;
    }

    /// <summary>
    /// Returns a string with the data in a form suitable for debugging.
    /// <para>
    /// Prints the buffer as hex text in the form | 00 01 02 03 04 05 06 07 08 09 0A |
    /// </para>
    /// </summary>
    /// <param name="source">byte array with values to display</param>
    /// <returns>String form of the supplied byte array</returns>
    public static string DisplayDebugHexArray(Byte[] source) {
        // If input is empty return empty string
        if (source == null || source.Length == 0)
            return "";

        string result = "";
        for (int j = 0; j < source.Length; j++)
            result += string.Format(CultureInfo.InvariantCulture, "{0:X2} ", source[j]);
        return result;
    }

    /// <summary>
    /// Returns a string that will format and trace the buffer.
    /// </summary>
    /// <param name="prefix">Information string put at beginning of debug output</param>
    /// <param name="traceBuffer">Byte array with data</param>
    /// <param name="traceBufferLength">Length of data to process in the byte array.  (Byte array could contain more)</param>
    /// <returns>String representation of the data in the byte array</returns>
    public static string FormatHexTraceBuffer(string prefix, Byte[] traceBuffer, int traceBufferLength) {
        // Returns null rather than an empty string for empty input.
        if (traceBuffer == null || traceBuffer.Length == 0) return null;

        if (traceBuffer.Length < traceBufferLength) traceBufferLength = traceBuffer.Length;

        int i = 0;
        int x = 0;
        string stringBuffer = "";
        string asciiBuffer = "";
        string trace = "";

        // Assemble a string consisting of 16 bytes in hex and then an ASCII
        // representation of those same bytes.
        // Once the string length reaches 16 bytes, flush it to debugger.
        // Repeat for all bytes.  Final partial group is output to debugger at very end.
        while (x < traceBufferLength) {
            byte b = traceBuffer[x];
            stringBuffer += string.Format(CultureInfo.InvariantCulture, "{0:X2} ", b);

            // 0x7E ('~') is excluded as well as control characters and bytes from 0x7F up.
            if (b >= 0x20 && b < 0x7E) // Displayable characters only
                asciiBuffer += (char)b;
            else
                asciiBuffer += ".";


            x++;
            i++;
            // An extra space after the 8th byte splits each 16-byte line into two halves.
            if (i == 8) {
                stringBuffer += " ";
                asciiBuffer += " ";
            }
            if ((i == 16) || (x == traceBufferLength)) {
                // Byte positions are 1-based, e.g. the second full line reads 0017-0032. The hex
                // column is padded to 50 characters so the ASCII column lines up on a short last
                // line.
                trace += string.Format(CultureInfo.InvariantCulture, "{0}{1:0000}-{2:0000}   {3,-50}\t{4}", prefix, x - i + 1, x, stringBuffer, asciiBuffer) + Environment.NewLine;
                i = 0;
                stringBuffer = "";
                asciiBuffer = "";
            }
        }
        return trace;
    }

    /// <summary>
    /// Converts and returns a <code>int</code> representing the
    /// <code>BCD</code> value passed in.
    /// </summary>
    /// <param name="value">BCD value to convert</param>
    /// <returns>Int representation of the BCD value</returns>
    public static byte IntToBCD(int value) {
        // We only handle 2 characters
        if (value > 99) return 0;

        // The byte result must be the format of two 4 bit values
        byte result = (byte)(((value / 10) << 4));
        // 42 becomes 0x42. Any value over 99 returns 0, which is also the encoding of 0. Negative
        // values are not checked.
        result |= (byte)(value % 10);
        return result;
    }

    /// <summary>
    /// Converts and returns a <code>BCD</code> representing the
    /// <code>int</code> value passed in.
    /// </summary>
    /// <param name="value">Int value to convert</param>
    /// <returns>BCD representation of the value</returns>
    public static int BCDToInt(byte value) {
        // 0x42 becomes 42. Nibbles above 9 are not checked, so 0x1A gives 20.
        return (value & 0x0F) + ((value >> 4) * 10);
    }

    /// <summary>
    /// Helper method to serialize an object.  Generator uses this to serialize data to generate
    /// classes that have proper data decorations.
    /// </summary>
    /// <param name="obj">Template of object that I need to serialize</param>
    /// <returns>Serialized xml string</returns>
    public static string SerializeData<T>(T obj) {
        XmlWriterSettings settings = new XmlWriterSettings();
        settings.OmitXmlDeclaration = true;
        settings.NewLineHandling = NewLineHandling.None;
        settings.Indent = false;

        // Setting Namespace define list to avoid namespace prefix on each tag set.
        XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
        // An empty prefix and namespace stop the serializer from writing the default xsi and xsd
        // declarations.
        ns.Add("","");

        using (StringWriter textWriter = new StringWriter(CultureInfo.InvariantCulture)) {
            XmlWriter writer = XmlWriter.Create(textWriter, settings);
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(writer, obj, ns);
            writer.Flush();
            return textWriter.ToString();
        }
    }

    /// <summary>
    /// Helper method to deserialize an object.
    /// This is used by the PINPad and EMVParameterManager to deserialize the messages.
    /// </summary>
    /// <param name="serializedData">serialized xml string</param>
    /// <returns>object</returns>
    public static T DeserializeData<T>(string serializedData) {
        // Null or empty input gives a new default instance of T, so T needs a public parameterless
        // constructor.
        if (serializedData == null || serializedData.Length == 0) return (T)Activator.CreateInstance(typeof(T));

        XmlSerializer serializer = new XmlSerializer(typeof(T));
        // The XML declaration is prepended because SerializeData omits it.
        using (StringReader textReader = new StringReader("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + serializedData)) {
            return (T)serializer.Deserialize(textReader);
        }
    }
}
}
