/*
 * Computes a 32-bit CRC four bits at a time from a 16-entry table, shifting left so that the top
 * nibble selects each entry. BitConverter reads the input as 32-bit words in machine byte order,
 * so the length must be a multiple of four.
 */
using System;

namespace LANTAVEX.CRC
{
    public static class CRC32
    {
        private static readonly UInt32[] _TableCRC32 = new UInt32[]
            {
                0x0000000, 0x04C11DB7, 0x09823B6E, 0x0D4326D9, 0x130476DC, 0x17C56B6B, 0x1A864DB2, 0x1E475005,
                0x2608EDB8, 0x22C9F00F, 0x2F8AD6D6, 0x2B4BCB61, 0x350C9B64, 0x31CD86D3, 0x3C8EA00A, 0x384FBDBD
            };

        public static UInt32 Calculate(byte[] buffer, int offset, int length)
        {
            // A length of 6, or a range ending past the buffer, throws ArgumentException.
            if (buffer.Length < offset + length || length % 4 != 0)
                throw new ArgumentException();

            // Starts from all ones and is returned without a final XOR, so an empty range gives
            // 0xFFFFFFFF.
            UInt32 result = 0xFFFFFFFF;
            for (int i = offset; i < offset + length; i += 4)
            {
                result ^= BitConverter.ToUInt32(buffer, i);
                // Eight nibble steps consume all 32 bits of the word XORed in above.
                result = (result << 4) ^ _TableCRC32[result >> 28];
                result = (result << 4) ^ _TableCRC32[result >> 28];
                result = (result << 4) ^ _TableCRC32[result >> 28];
                result = (result << 4) ^ _TableCRC32[result >> 28];
                result = (result << 4) ^ _TableCRC32[result >> 28];
                result = (result << 4) ^ _TableCRC32[result >> 28];
                result = (result << 4) ^ _TableCRC32[result >> 28];
                result = (result << 4) ^ _TableCRC32[result >> 28];
            }

            return result;
        }
    }
}
