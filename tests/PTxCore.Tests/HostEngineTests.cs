/*
 * Builds ISO 8583 and FID-based messages with the host engines and parses them back. Each engine
 * takes a table of field handlers. A handler has a getter for the outgoing bytes and a function
 * that reports how many bytes the field takes in an incoming buffer. Pack selects fields from a
 * bitmap or a FID list, Assemble joins them, and Unpack walks a buffer with the length functions,
 * filling PackedFields or calling the setters. The tests pin exact byte layouts, round trips, and
 * the errors raised for fields that have no handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TELNOVO.PaymentTransactionEngine;
using TELNOVO.PaymentTransactionEngine.HostDrivers;
using Xunit;
using BitMapFunction = TELNOVO.PaymentTransactionEngine.HostDrivers.HostEngineISO8583.BitMapFunction;

namespace PTxCore.Tests
{
    public class HostEngineTests
    {
        private static readonly byte[] Mac = { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 };

        private static BitMapFunction Fixed(string value)
        {
            // The getter returns null when value is null, which drops the field; the length
            // function returns the value's own length, so unpacking expects the same width that
            // was packed.
            return new BitMapFunction(() => value == null ? null : Encoding.ASCII.GetBytes(value), (response, index) => value.Length);
        }

        private static BitMapFunction[] Functions(string amount = "000000001250")
        {
            // The array has 129 slots so bits 1 to 128 index it directly; slot 0 holds the message
            // type.
            var functions = new BitMapFunction[129];
            functions[0] = Fixed("0200");
            functions[2] = new BitMapFunction(() => Encoding.ASCII.GetBytes("164111111111111111"),
                (response, index) => 2 + int.Parse(Encoding.ASCII.GetString(response, index, 2)));
            functions[3] = Fixed("000000");
            functions[4] = Fixed(amount);
            functions[11] = Fixed("000123");
            functions[41] = Fixed("TERM0001");
            functions[70] = Fixed("301");
            functions[128] = new BitMapFunction(() => Mac, (response, index) => 8);
            return functions;
        }

        internal static string BitMap(params int[] bits)
        {
            // Any bit above 64 needs the 16-byte form; otherwise the map is 8 bytes. Bit b sets
            // mask 0x80 >> ((b-1) % 8) in byte (b-1)/8, so bit 2 sets 0x40 in byte 0 and bit 128
            // sets 0x01 in byte 15.
            var map = new byte[bits.Max() > 64 ? 16 : 8];
            foreach (int bit in bits)
                map[(bit - 1) / 8] |= (byte)(0x80 >> ((bit - 1) % 8));
            return B2Utilities.HexArrayToString(map);
        }

        [Theory]
        [InlineData(HostEngineISO8583.BitMapFormat.Binary, 81)]
        [InlineData(HostEngineISO8583.BitMapFormat.Ascii, 97)]
        public void Iso8583MessageWithSecondaryBitmapParsesBackWhole(HostEngineISO8583.BitMapFormat format, int length)
        {
            var request = new HostEngineISO8583(format, Functions());
            request.Pack(BitMap(2, 3, 4, 11, 41, 70, 128));
            byte[] message = request.Assemble();
            // Binary 81 is 4 bytes of type, 16 of bitmaps, then 18+6+12+6+8+3+8 = 61 for fields 2,
            // 3, 4, 11, 41, 70 and 128. ASCII adds 16 because each bitmap byte becomes two hex
            // characters, giving 97.
            Assert.Equal(length, message.Length);
            Assert.Equal("0200", Encoding.ASCII.GetString(message, 0, 4));

            // A fresh engine with the same handlers parses the message, so nothing carries over
            // from packing.
            var response = new HostEngineISO8583(format, Functions());
            Assert.True(response.Unpack(message));
            Assert.Equal("164111111111111111", Encoding.ASCII.GetString(response.PackedFields[2]));
            Assert.Equal("TERM0001", Encoding.ASCII.GetString(response.PackedFields[41]));
            Assert.Equal("301", Encoding.ASCII.GetString(response.PackedFields[70]));
            Assert.Equal(Mac, response.PackedFields[128]);
        }

        [Fact]
        public void RequestedBitWithoutDataStaysClear()
        {
            var engine = new HostEngineISO8583(HostEngineISO8583.BitMapFormat.Binary, Functions(amount: null));
            engine.Pack(BitMap(3, 4, 11));
            byte[] message = engine.Assemble();

            // Bit 4 was requested but its getter gave null, so its bit is cleared and the bitmap
            // equals one built from 3 and 11 alone.
            Assert.Equal(BitMap(3, 11), B2Utilities.HexArrayToString(message, 4, 8));
            // 4 type bytes, 8 bitmap bytes, then 6 each for fields 3 and 11.
            Assert.Equal(4 + 8 + 6 + 6, message.Length);
            Assert.Null(engine.PackedFields[4]);
        }

        [Fact]
        public void MissingIso8583HandlerIsReported()
        {
            var engine = new HostEngineISO8583(HostEngineISO8583.BitMapFormat.Binary, Functions());
            // Bit 5 has no handler at all, so Pack fails and names it.
            var e = Assert.Throws<PTxCoreException>(() => engine.Pack(BitMap(3, 5)));
            Assert.StartsWith("Missing ISO8583 field handler!: Pack Bit 5", e.Message);

            var functions = Functions();
            // A handler with a getter but no length function packs normally and fails only when
            // Unpack reaches bit 11.
            functions[11] = new BitMapFunction(() => Encoding.ASCII.GetBytes("000123"), null);
            var sender = new HostEngineISO8583(HostEngineISO8583.BitMapFormat.Binary, functions);
            sender.Pack(BitMap(3, 11));
            e = Assert.Throws<PTxCoreException>(() => sender.Unpack(sender.Assemble()));
            Assert.StartsWith("Missing ISO8583 field handler!: Unpack Bit 11", e.Message);
        }

        [Fact]
        public void MacDataJoinsItsElementsInSlotOrder()
        {
            var mac = new ISO8583MACData();
            // The slots are set out of order but are still joined by slot number.
            mac.Set(3, "C");
            mac.Set(1, "A");
            Assert.Equal("AC", mac.GetDataElementString());
            Assert.Equal("C", mac.Get(3));
            // After Clear the joined string is empty rather than null.
            mac.Clear();
            Assert.Equal("", mac.GetDataElementString());
        }

        private static HostEngineBase24 Base24(Dictionary<string, string> received)
        {
            // Each FID gets a getter for its fixed text (null for none) and a setter that records
            // what Unpack delivers into received, keyed by FID.
            HostEngineBase24.FidFunction Fid(string fid, string value) =>
                new HostEngineBase24.FidFunction(fid, () => value == null ? null : Encoding.ASCII.GetBytes(value), v => { received[fid] = Encoding.ASCII.GetString(v); return true; });
            return new HostEngineBase24(new[]
            {
                Fid("HEADER", new string('H', HostEngineBase24.HeaderSize)),
                Fid("A", "alpha"), Fid("B", null), Fid("B1", "one"), Fid("B2", "two"), Fid("C", "gamma"),
            });
        }

        [Fact]
        public void Base24MessageIsBuiltAndParsedByFid()
        {
            var received = new Dictionary<string, string>();
            var engine = Base24(received);
            // "B.12" packs B followed by its sub-FIDs 1 and 2, which are served by the B1 and B2
            // handlers.
            engine.Pack("A,B.12,C");
            byte[] message = engine.Assemble();

            // B has no value, so it contributes only the separator byte and its letter before the
            // two sub-FIDs.
            byte[] expected = Encoding.ASCII.GetBytes(new string('H', 48))
                .Concat(engine.BuildFid('A', "alpha")).Concat(new byte[] { 0x1C, (byte)'B' })
                .Concat(engine.BuildSubFid('1', "one")).Concat(engine.BuildSubFid('2', Encoding.ASCII.GetBytes("two")))
                .Concat(engine.BuildFid('C', "gamma")).ToArray();
            Assert.Equal(expected, message);

            Assert.True(engine.Unpack(message));
            // Unpack lists B1 and B2 as separate entries after B.
            Assert.Equal(new[] { "A", "B", "B1", "B2", "C" }, engine.PackedFidFields.Select(f => f.Fid));
            Assert.Equal("alpha", received["A"]);
            // The empty B field reaches its setter as an empty string.
            Assert.Equal("", received["B"]);
            Assert.Equal("two", received["B2"]);
            Assert.Equal("gamma", received["C"]);
            Assert.Equal(new string('H', 48), received["HEADER"]);
            // 47 bytes is one short of the 48-byte header, so Unpack returns false instead of
            // throwing.
            Assert.False(engine.Unpack(new byte[47]));
        }

        [Fact]
        public void Base24HeaderHelpersAndUnknownFid()
        {
            var engine = Base24(new Dictionary<string, string>());
            byte[] header = new byte[HostEngineBase24.HeaderSize];
            engine.SetMessageSubType(header, (byte)'5');
            engine.SetResponseCode(header, Encoding.ASCII.GetBytes("051"));
            Assert.Equal((byte)'5', engine.GetMessageSubType(header));
            // The response code lands in the last three bytes of the 48-byte header, offsets 45 to
            // 47.
            Assert.Equal("051", Encoding.ASCII.GetString(header, 45, 3));

            var e = Assert.Throws<PTxCoreException>(() => engine.Pack("A,Z"));
            Assert.StartsWith("Missing BASE24 FID field handler!: Pack Fid Z", e.Message);
            // A valid header followed by one FID lets Unpack get as far as Q, which has no
            // handler.
            byte[] unknown = header.Concat(engine.BuildFid('Q', "x")).ToArray();
            e = Assert.Throws<PTxCoreException>(() => engine.Unpack(unknown));
            Assert.StartsWith("Missing BASE24 FID field handler!: Unpack Fid Q", e.Message);
        }
    }
}
