/*
 * Round-trips MessageFrame through its byte list and its packed uint, and checks that parsing
 * refuses a bad CRC or inconsistent lengths. Sample's two known payload words let each test trace
 * exact bytes: four header bytes, eight payload bytes and four CRC bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BusProtocol.Material;
using BusProtocol.Util;
using Xunit;

namespace NorbeVel.Tests
{
    public class MessageFrameTests
    {
        private static MessageFrame Sample() =>
            new MessageFrame(0xAF, 0x1F, 3, new List<uint> { 0x01020304, 0xFFFFFFFF });

        [Fact]
        public void TxBytesParseBackWithTheSameFields()
        {
            var bytes = Sample().GetTxBytes();
            var parsed = new MessageFrame(bytes, false, ignoreCrc: false);

            Assert.Equal(16, bytes.Count);
            // TxCount is never passed to the constructor; it comes out as 2, the number of payload
            // words.
            Assert.Equal(new byte[] { 0xAF, 0x1F, 2, 3 }, new[] { parsed.Address, parsed.Register, parsed.TxCount, parsed.RxCount });
            Assert.Equal(new List<uint> { 0x01020304, 0xFFFFFFFF }, parsed.Payload);
            Assert.True(parsed.CrcValid);
            Assert.False(parsed.IsMasterFrame);
        }

        [Fact]
        public void CrcIsTheCommonCrc32AndRefusesAChangedByte()
        {
            // 0xCBF43926 is the standard CRC-32 check value for the ASCII digits 1 to 9.
            Assert.Equal(0xCBF43926u, Crc32.Calculate(Encoding.ASCII.GetBytes("123456789").ToList(), 0));

            var bytes = Sample().GetTxBytes();
            // Byte 5 is the second byte of the first payload word, stored little-endian as 04 03
            // 02 01, so flipping bit 4 turns 03 into 13 and the word into 0x01021304.
            bytes[5] ^= 0x10;
            Assert.Throws<FormatException>(() => new MessageFrame(bytes, false, ignoreCrc: false));

            var parsed = new MessageFrame(bytes, false, ignoreCrc: true);
            Assert.False(parsed.CrcValid);
            Assert.Equal(0x01021304u, parsed.Payload[0]);
        }

        [Fact]
        public void MalformedLengthsAreRefused()
        {
            var bytes = Sample().GetTxBytes();
            Assert.Throws<FormatException>(() => new MessageFrame(bytes.Take(15).ToList(), false, true));
            Assert.Throws<FormatException>(() => new MessageFrame(new List<byte>(), false, true));

            bytes[2] = 1;
            // With TxCount set to 1 the header promises four payload bytes where eight follow, so
            // the frame is refused even with the CRC ignored.
            Assert.Throws<FormatException>(() => new MessageFrame(bytes, false, true));

            // 256 payload words cannot be counted in the byte-sized TxCount.
            Assert.Throws<ArgumentException>(() => new MessageFrame(1, 2, 0, Enumerable.Repeat(0u, 256).ToList()));
        }

        [Fact]
        public void FromUintReadsBackWhatGetTxUintPacks()
        {
            var frame = MessageFrame.FromUint(Sample().GetTxUint());

            Assert.Equal(new byte[] { 0xAF, 0x1F, 2, 3 }, new[] { frame.Address, frame.Register, frame.TxCount, frame.RxCount });
            Assert.Equal(new List<uint> { 0x01020304, 0xFFFFFFFF }, frame.Payload);
        }
    }
}
