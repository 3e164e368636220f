/*
 * Packs signed integers into a variable number of bytes and unpacks arrays and interleaved
 * multi-channel sample blocks. In the first byte, bit 0x40 holds the sign, the low six bits hold
 * the low magnitude bits and 0x80 is a continuation flag. Each following byte adds seven more
 * bits, lowest first, with its own 0x80 flag. The channel decoders read either such packed values
 * or fixed-width raw values through LANTAVEXHelper.FromByteArray. They advance the shared offset
 * past what they consumed and split the samples round-robin into one array per channel.
 */
using System;
using System.Collections.Generic;
using LANTAVEX.Serialization;
using LANTAVEX.Serialization.Exceptions;
using LANTAVEX.Packets;

namespace LANTAVEX.Processing.Compressing
{
    public static class DynamicIntCompressor
    {
        /// <summary>
        /// For example, 100 becomes [0xA4, 0x01]: 36 with the flag set, then 1 worth 64. -100
        /// becomes [0xE4, 0x01]. Zero is written as 0x40, which decodes back to 0. Up to five bytes
        /// are written with no bounds check, and int.MinValue makes Math.Abs throw
        /// OverflowException.
        /// </summary>
        public static void Compress(int value, byte[] buffer, ref int offset)
        {
            // Запись знака:
            buffer[offset] = value > 0 ? (byte)0 : (byte)0x40;

            // Первые 6 бит
            buffer[offset] += (byte)((value = Math.Abs(value)) % 0x40);
            buffer[offset++] += (byte)((value /= 0x40) != 0 ? 0x80 : 0);

            while (value != 0)
            {
                buffer[offset] = (byte)(value % 0x80);
                buffer[offset++] += (byte)((value /= 0x80) != 0 ? 0x80 : 0);
            }
        }

        /// <summary>
        /// Reads until it meets a byte without 0x80 and leaves offset just past the value. Each
        /// extra byte is shifted by 6, 13, 20 and so on bits, then added, or subtracted for
        /// negative values. Running off the buffer throws InvalidLengthException through ReadByte.
        /// </summary>
        public static int Decompress(byte[] buffer, ref int offset)
        {
            int shift = 0;
            byte current = ReadByte(buffer, ref offset);
            int value = current & 0x3F;

            if ((current & 0x40) == 0)
            {
                while ((current & 0x80) != 0)
                {
                    current = ReadByte(buffer, ref offset);
                    value += ((current & 0x7F) << ((shift++) * 7 + 6));
                }
            }
            else
            {
                value = -value;
                while ((current & 0x80) != 0)
                {
                    current = ReadByte(buffer, ref offset);
                    value -= ((current & 0x7F) << ((shift++) * 7 + 6));
                }
            }

            return value;
        }

        private static byte ReadByte(byte[] buffer, ref int offset)
        {
            if (offset < 0 || offset >= buffer.Length)
                throw new InvalidLengthException($"Выход за границы буфера ({offset} из {buffer.Length})");

            return buffer[offset++];
        }

        /// <summary>
        /// Multiplies in long, so an oversize product such as 100000 x 100000 is caught instead of
        /// wrapping around.
        /// </summary>
        private static int GetTotalLength(int channelCount, int channelDataLength)
        {
            long total = (long)channelCount * channelDataLength;

            if (channelCount < 0 || channelDataLength < 0 || total > int.MaxValue)
                throw new InvalidLengthException($"Недопустимый размер данных каналов ({channelCount} x {channelDataLength})");

            return (int)total;
        }

        public static Array DecompressArray(byte[] buffer, ref int offset, Type elementType, int elementsCount)
        {
            Array array;

            // Only these small integer types are accepted; any other element type throws
            // NotSupportedException.
            switch (Type.GetTypeCode(elementType))
            {
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Byte:
                case TypeCode.UInt16:
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Every packed value takes at least one byte, so more elements than remaining bytes
            // cannot fit. Values outside the element type's range make Convert.ChangeType throw
            // OverflowException.
            if (elementsCount < 0 || offset < 0 || elementsCount > buffer.Length - offset)
                throw new InvalidLengthException($"Количество элементов ({elementsCount}) превышает размер данных ({buffer.Length - offset})");

            array = Array.CreateInstance(elementType, elementsCount);

            for (int i = 0; i < array.Length; i++)
            {
                int value = Decompress(buffer, ref offset);
                array.SetValue(Convert.ChangeType(value,  elementType), i);
            }

            return array;
        }

        /// <summary>
        /// Samples are interleaved, so index j belongs to channel j % channelCount. With two
        /// channels, [a0, b0, a1, b1] yields channelStartIdx → [a0, a1] and channelStartIdx + 1 →
        /// [b0, b1].
        /// </summary>
        public static Dictionary<int, Array> DecompressChannels(byte[] buffer, ref int offset, Type elementType, 
                                                                int channelStartIdx, int channelCount, int channelDataLength)
        {
            var result = new Dictionary<int, Array>();

            Array array = DecompressArray(buffer, ref offset, elementType, GetTotalLength(channelCount, channelDataLength));

            for (int i = 0; i < channelCount; i++)
            {
                Array channelArray = Array.CreateInstance(elementType, channelDataLength);
                int cnt = 0;

                for (int j = i; j < array.Length; j += channelCount)
                {
                    channelArray.SetValue(array.GetValue(j), cnt++);
                }

                result[channelStartIdx + i] = channelArray;
            }

            return result;
        }

        /// <summary>
        /// The values are deltas; a running sum restores absolute samples, so [5,1,-2] becomes
        /// [5,6,4]. The sum goes through dynamic and is stored as the element type, which throws if
        /// it overflows that type.
        /// </summary>
        public static Dictionary<int, Array> DecompressChannelsVector(byte[] buffer, ref int offset, Type elementType, 
                                                                      int channelStartIdx, int channelCount, int channelDataLength)
        {
            Dictionary<int, Array> result = DecompressChannels(buffer, ref offset, elementType, channelStartIdx, channelCount, channelDataLength);

            // Each channel is summed on its own, so deltas never carry from one channel into the
            // next. Starting at 1 leaves the first sample as the base.
            foreach (Array array in result.Values)
            {
                for (int i = 1; i < array.Length; i++)
                {
                    dynamic prev = array.GetValue(i - 1);
                    dynamic cur = array.GetValue(i);

                    array.SetValue(Convert.ChangeType(prev + cur, elementType), i);
                }
            }

            return result;
        }

        /// <summary>
        /// Splits channels the same way as DecompressChannels, but the samples are fixed-width
        /// values in machine byte order rather than packed ones.
        /// </summary>
        public static Dictionary<int, Array> DecompressChannelsNone(byte[] buffer, ref int offset, Type elementType,
                                                                    int channelStartIdx, int channelCount, int channelDataLength)
        { 
            var result = new Dictionary<int, Array>();

            Type arrayType = elementType.MakeArrayType();
            int length = GetTotalLength(channelCount, channelDataLength);

            int byteLength = Serializer.GetTypeByteLength(arrayType, length);

            if (byteLength < 0 || offset < 0 || byteLength > buffer.Length - offset)
                throw new InvalidLengthException($"Длина данных каналов ({byteLength}) превышает размер буфера ({buffer.Length - offset})");

            Array array = (Array)LANTAVEXHelper.FromByteArray(buffer, offset, byteLength, arrayType);
            // FromByteArray takes no ref offset, so the offset is advanced here by the bytes it
            // consumed.
            offset += byteLength;

            for (int i = 0; i < channelCount; i++)
            {
                Array channelArray = Array.CreateInstance(elementType, channelDataLength);
                int cnt = 0;

                for (int j = i; j < array.Length; j += channelCount)
                {
                    channelArray.SetValue(array.GetValue(j), cnt++);
                }

                result[channelStartIdx + i] = channelArray;
            }

            return result;
        }
    }
}
