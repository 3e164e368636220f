/*
 * Checks DynamicIntCompressor round trips. Values written by Compress are read back singly, as
 * typed arrays, as interleaved channels, as raw fixed-width channels and as channel vectors built
 * from deltas. Each decompress call advances the shared offset past what it read, so consecutive
 * calls continue where the last one stopped, and input that is too short raises
 * InvalidLengthException.
 */
using System;
using System.Linq;
using LANTAVEX.Processing.Compressing;
using LANTAVEX.Serialization.Exceptions;
using Xunit;

namespace LANTAVEX.Tests
{
    public class CompressorTests
    {
        private static byte[] Compress(params int[] values)
        {
            // Five bytes per value is the room this helper allows for each encoded int; the result
            // is cut to the bytes actually written.
            var buffer = new byte[values.Length * 5];
            int offset = 0;
            foreach (int value in values)
                DynamicIntCompressor.Compress(value, buffer, ref offset);
            return buffer.Take(offset).ToArray();
        }

        [Fact]
        public void CompressedChannelData()
        {
            byte[] data = Compress(100, -5, 0, 70000, -70000);
            // 100 takes two bytes and -5 only one, so the encoded size follows the magnitude.
            Assert.Equal(new byte[] { 0xA4, 0x01, 0x45 }, data.Take(3));

            int offset = 0;
            Assert.Equal(new short[] { 100, -5, 0 }, DynamicIntCompressor.DecompressArray(data, ref offset, typeof(short), 3));
            Assert.Equal(70000, DynamicIntCompressor.Decompress(data, ref offset));
            Assert.Equal(-70000, DynamicIntCompressor.Decompress(data, ref offset));
            Assert.Equal(data.Length, offset);

            offset = 0;
            // After the element type come the first channel number (3), the channel count and the
            // samples per channel. Values alternate between channels, so channel 3 gets 1, 3, 5.
            var channels = DynamicIntCompressor.DecompressChannels(Compress(1, 2, 3, 4, 5, 6), ref offset, typeof(int), 3, 2, 3);
            Assert.Equal(new[] { 1, 3, 5 }, channels[3]);
            Assert.Equal(new[] { 2, 4, 6 }, channels[4]);

            offset = 1;
            // Starting at offset 1 skips the leading 0xFF; what follows is four raw shorts, two
            // per channel.
            byte[] raw = new byte[] { 0xFF }.Concat(new short[] { 1, 2, 3, -4 }.SelectMany(BitConverter.GetBytes)).ToArray();
            channels = DynamicIntCompressor.DecompressChannelsNone(raw, ref offset, typeof(short), 0, 2, 2);
            Assert.Equal(new short[] { 1, 3 }, channels[0]);
            Assert.Equal(new short[] { 2, -4 }, channels[1]);
            Assert.Equal(raw.Length, offset);
        }

        [Theory]
        [InlineData(typeof(short), -2)]
        [InlineData(typeof(sbyte), -2)]
        [InlineData(typeof(int), -2)]
        [InlineData(typeof(byte), 1)]
        [InlineData(typeof(ushort), 1)]
        public void DecompressChannelsVectorSumsDeltasAsElementType(Type elementType, int fifthDelta)
        {
            int offset = 0;
            // The first two values start the channels and the rest are added on as deltas: channel
            // 0 is 5, 5+1, 6+fifthDelta and channel 1 is 10, 12, 15. Unsigned types get a positive
            // delta.
            var channels = DynamicIntCompressor.DecompressChannelsVector(Compress(5, 10, 1, 2, fifthDelta, 3), ref offset, elementType, 0, 2, 3);

            Assert.Equal(elementType, channels[0].GetType().GetElementType());
            Assert.Equal(new[] { 5, 6, 5 + 1 + fifthDelta }, channels[0].Cast<object>().Select(Convert.ToInt32));
            Assert.Equal(new[] { 10, 12, 15 }, channels[1].Cast<object>().Select(Convert.ToInt32));
        }

        [Fact]
        public void TruncatedDataThrowsInvalidLength()
        {
            int offset = 0;
            // 0xA4 alone is the first byte of the two-byte form of 100, with nothing after it.
            Assert.Throws<InvalidLengthException>(() => DynamicIntCompressor.Decompress(new byte[] { 0xA4 }, ref offset));
            offset = 0;
            // Two channels of two samples need four values, and three bytes hold at most three.
            Assert.Throws<InvalidLengthException>(() => DynamicIntCompressor.DecompressChannels(new byte[] { 1, 2, 3 }, ref offset, typeof(short), 0, 2, 2));
            offset = 0;
            // Raw shorts for 2 × 2 samples need 8 bytes, not 6.
            Assert.Throws<InvalidLengthException>(() => DynamicIntCompressor.DecompressChannelsNone(new byte[6], ref offset, typeof(short), 0, 2, 2));
            // long is not an element type this decompressor handles.
            Assert.Throws<NotSupportedException>(() => DynamicIntCompressor.DecompressArray(new byte[1], ref offset, typeof(long), 1));
        }
    }
}
