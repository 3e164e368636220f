/*
 * Checks the helpers that turn values into little-endian byte arrays and back, both in memory and
 * through a stream, and the stream extensions that read an exact count of bytes forward or
 * backward. The first test round-trips numbers, an enum, arrays, strings and ShortDateTime, then
 * writes two values to one stream and reads them back from the end. The second walks a stream
 * forward and back, then repeats with a stream that returns one byte per read, so the exact reads
 * must keep reading until the count is filled.
 */
using System;
using System.IO;
using System.Text;
using LANTAVEX.DataTypes;
using LANTAVEX.Extensions;
using LANTAVEX.Packets;
using LANTAVEX.Serialization.Exceptions;
using Xunit;

namespace LANTAVEX.Tests
{
    public class ByteArrayTests
    {
        [Fact]
        public void ValuesToBytesAndBack()
        {
            // -2 in two's complement is 0xFFFFFFFE, and the least significant byte comes first.
            Assert.Equal(new byte[] { 0xFE, 0xFF, 0xFF, 0xFF }, LANTAVEXHelper.ToByteArray(-2));
            Assert.Equal(new byte[] { 0x20 }, LANTAVEXHelper.ToByteArray(TestCommands.Message));
            Assert.Equal(new byte[] { 1, 0, 2, 0 }, LANTAVEXHelper.ToByteArray(new ushort[] { 1, 2 }));
            Assert.Equal(new byte[] { 0x41, 0 }, LANTAVEXHelper.ToByteArray("A", Encoding.Unicode));
            // Each ShortDateTime takes four bytes, its seconds count, so 1 and 2 give two
            // four-byte groups.
            Assert.Equal(new byte[] { 1, 0, 0, 0, 2, 0, 0, 0 }, LANTAVEXHelper.ToByteArray(new[] { new ShortDateTime(1), new ShortDateTime(2) }));

            Assert.Equal(1.5, LANTAVEXHelper.FromByteArray(BitConverter.GetBytes(1.5), 0, 8, typeof(double)));
            // The offset of 1 skips the leading 0 and reads only the 0x20 byte.
            Assert.Equal(TestCommands.Message, LANTAVEXHelper.FromByteArray(new byte[] { 0, 0x20 }, 1, 1, typeof(TestCommands)));
            // {1, 0} is 1 and {0xFF, 0xFF} is -1 when read as little-endian shorts.
            Assert.Equal(new short[] { 1, -1 }, LANTAVEXHelper.FromByteArray(new byte[] { 1, 0, 0xFF, 0xFF }, 0, 4, typeof(short[])));
            // The length is 3 because é takes two bytes in UTF-8.
            Assert.Equal("hé", LANTAVEXHelper.FromByteArray(Encoding.UTF8.GetBytes("hé"), 0, 3, typeof(string), Encoding.UTF8));
            Assert.Equal(86400u, ((ShortDateTime)LANTAVEXHelper.FromByteArray(BitConverter.GetBytes(86400), 0, 4, typeof(ShortDateTime))).SecondsCount);
            // Three bytes cannot be split into two-byte shorts, so the length is refused.
            Assert.Throws<InvalidLengthException>(() => LANTAVEXHelper.FromByteArray(new byte[3], 0, 3, typeof(short[])));

            var stream = new MemoryStream();
            LANTAVEXHelper.ToByteArray((ushort)7, stream);
            LANTAVEXHelper.ToByteArray(9L, stream);
            // After the writes the position is 10. The true flag reads backward: first the long
            // from bytes 2 to 9, then the ushort from bytes 0 and 1. This leaves the position at
            // 0, so the next forward read sees 7 again.
            Assert.Equal(9L, LANTAVEXHelper.FromByteArray<long>(stream, 8, true));
            Assert.Equal((ushort)7, LANTAVEXHelper.FromByteArray<ushort>(stream, 2, true));
            Assert.Equal(0, stream.Position);
            Assert.Equal((ushort)7, LANTAVEXHelper.FromByteArray<ushort>(stream, 2));
            // A length of zero is rejected.
            Assert.Throws<ArgumentException>(() => LANTAVEXHelper.FromByteArray<long>(stream, 0));
        }

        [Fact]
        public void StreamReadExactAndBack()
        {
            var stream = new MemoryStream(new byte[] { 1, 2, 3, 4, 5 });
            Assert.Equal(new byte[] { 1, 2, 3 }, stream.ReadExact(3));
            // The backward read returns the two bytes before position 3 in forward order and moves
            // the position to 1.
            Assert.Equal(new byte[] { 2, 3 }, stream.ReadBackExact(2));
            Assert.Equal(1, stream.Position);

            // ReadBack takes no more than lies before the position.
            var buffer = new byte[4];
            Assert.Equal(1, stream.ReadBack(buffer, 0, 4));
            Assert.Equal(0, stream.Position);
            // At position 0 nothing lies before, so an exact backward read fails. From position 3
            // only two of the five bytes remain.
            Assert.Throws<Exception>(() => stream.ReadBackExact(1));
            stream.Position = 3;
            Assert.Throws<Exception>(() => stream.ReadExact(3));

            var trickle = new OneByteStream(new byte[] { 1, 2, 3, 4 });
            Assert.Equal(new byte[] { 1, 2, 3 }, trickle.ReadExact(3));
            Assert.Equal(new byte[] { 2, 3 }, trickle.ReadBackExact(2));
        }

        // Hands out one byte per read, as a network stream may.
        private class OneByteStream : MemoryStream
        {
            public OneByteStream(byte[] bytes) : base(bytes) { }
            /// <summary>
            /// Both Read overloads are capped at one byte, so whichever overload ReadExact calls
            /// gets the trickle.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 1));
            public override int Read(Span<byte> buffer) => base.Read(buffer.Slice(0, Math.Min(buffer.Length, 1)));
        }
    }
}
