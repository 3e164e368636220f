/*
 * Computes 16-bit CRCs from a 256-entry lookup table that the constructor picks once from the
 * Polynom value. For DNP the table is a fixed literal, and Calculate runs a left-shifting update
 * with a final inversion. For every other value, BuildTable derives a right-shifting
 * (bit-reflected) table from the polynomial, and Calculate chains the single-byte overload. Only
 * the table is kept between calls, so one instance can serve many buffers.
 */
using System;

namespace LANTAVEX.CRC
{
    public partial class CRC16
    {
        /// <summary>
        /// Lookup table indexed by one byte; it is assigned in the constructor and never replaced
        /// afterwards.
        /// </summary>
        private readonly UInt16[] _Table;
        private readonly Polynom _polynom;

        /// <summary>
        /// With no argument CCITT (0x8408) is used; the numeric value is also stored in the Polynom
        /// member.
        /// </summary>
        public CRC16(Polynom polynom = LANTAVEX.CRC.Polynom.CCITT)
        {
            _polynom = polynom;
            Polynom = (ushort)polynom;
            CalcCrcTable();
            if (_polynom == LANTAVEX.CRC.Polynom.DNP)
                _Table = new UInt16[]
                    {
                        0x0000, 0x3D65, 0x7ACA, 0x47AF, 0xF594, 0xC8F1, 0x8F5E, 0xB23B, 0xD64D, 0xEB28, 0xAC87, 0x91E2,
                        0x23D9, 0x1EBC, 0x5913, 0x6476, 0x91FF, 0xAC9A, 0xEB35, 0xD650, 0x646B, 0x590E, 0x1EA1, 0x23C4,
                        0x47B2, 0x7AD7, 0x3D78, 0x001D, 0xB226, 0x8F43, 0xC8EC, 0xF589, 0x1E9B, 0x23FE, 0x6451, 0x5934,
                        0xEB0F, 0xD66A, 0x91C5, 0xACA0, 0xC8D6, 0xF5B3, 0xB21C, 0x8F79, 0x3D42, 0x0027, 0x4788, 0x7AED,
                        0x8F64, 0xB201, 0xF5AE, 0xC8CB, 0x7AF0, 0x4795, 0x003A, 0x3D5F, 0x5929, 0x644C, 0x23E3, 0x1E86,
                        0xACBD, 0x91D8, 0xD677, 0xEB12, 0x3D36, 0x0053, 0x47FC, 0x7A99, 0xC8A2, 0xF5C7, 0xB268, 0x8F0D,
                        0xEB7B, 0xD61E, 0x91B1, 0xACD4, 0x1EEF, 0x238A, 0x6425, 0x5940, 0xACC9, 0x91AC, 0xD603, 0xEB66,
                        0x595D, 0x6438, 0x2397, 0x1EF2, 0x7A84, 0x47E1, 0x004E, 0x3D2B, 0x8F10, 0xB275, 0xF5DA, 0xC8BF,
                        0x23AD, 0x1EC8, 0x5967, 0x6402, 0xD639, 0xEB5C, 0xACF3, 0x9196, 0xF5E0, 0xC885, 0x8F2A, 0xB24F,
                        0x0074, 0x3D11, 0x7ABE, 0x47DB, 0xB252, 0x8F37, 0xC898, 0xF5FD, 0x47C6, 0x7AA3, 0x3D0C, 0x0069,
                        0x641F, 0x597A, 0x1ED5, 0x23B0, 0x918B, 0xACEE, 0xEB41, 0xD624, 0x7A6C, 0x4709, 0x00A6, 0x3DC3,
                        0x8FF8, 0xB29D, 0xF532, 0xC857, 0xAC21, 0x9144, 0xD6EB, 0xEB8E, 0x59B5, 0x64D0, 0x237F, 0x1E1A,
                        0xEB93, 0xD6F6, 0x9159, 0xAC3C, 0x1E07, 0x2362, 0x64CD, 0x59A8, 0x3DDE, 0x00BB, 0x4714, 0x7A71,
                        0xC84A, 0xF52F, 0xB280, 0x8FE5, 0x64F7, 0x5992, 0x1E3D, 0x2358, 0x9163, 0xAC06, 0xEBA9, 0xD6CC,
                        0xB2BA, 0x8FDF, 0xC870, 0xF515, 0x472E, 0x7A4B, 0x3DE4, 0x0081, 0xF508, 0xC86D, 0x8FC2, 0xB2A7,
                        0x009C, 0x3DF9, 0x7A56, 0x4733, 0x2345, 0x1E20, 0x598F, 0x64EA, 0xD6D1, 0xEBB4, 0xAC1B, 0x917E,
                        0x475A, 0x7A3F, 0x3D90, 0x00F5, 0xB2CE, 0x8FAB, 0xC804, 0xF561, 0x9117, 0xAC72, 0xEBDD, 0xD6B8,
                        0x6483, 0x59E6, 0x1E49, 0x232C, 0xD6A5, 0xEBC0, 0xAC6F, 0x910A, 0x2331, 0x1E54, 0x59FB, 0x649E,
                        0x00E8, 0x3D8D, 0x7A22, 0x4747, 0xF57C, 0xC819, 0x8FB6, 0xB2D3, 0x59C1, 0x64A4, 0x230B, 0x1E6E,
                        0xAC55, 0x9130, 0xD69F, 0xEBFA, 0x8F8C, 0xB2E9, 0xF546, 0xC823, 0x7A18, 0x477D, 0x00D2, 0x3DB7,
                        0xC83E, 0xF55B, 0xB2F4, 0x8F91, 0x3DAA, 0x00CF, 0x4760, 0x7A05, 0x1E73, 0x2316, 0x64B9, 0x59DC,
                        0xEBE7, 0xD682, 0x912D, 0xAC48
                    };
            else _Table = BuildTable(polynom);
        }

        /// <summary>
        /// No range check is made, so a range past the buffer end throws IndexOutOfRangeException
        /// partway through. With length 0 the result is 0xFFFF for DNP and 0 otherwise.
        /// </summary>
        public UInt16 Calculate(byte[] buffer, int offset, int length)
        {
            if (_polynom == LANTAVEX.CRC.Polynom.DNP)
            {
                UInt16 result = 0;
                for (int i = offset; i < offset + length; i++)
                    result = (UInt16)(_Table[(byte)((result >> 8) ^ buffer[i])] ^ (result << 8));

                // Final inversion: a raw result of 0x1234 is returned as 0xEDCB.
                return (UInt16)(result ^ 0xFFFF);
            }
            else
            {
                // Starts at 0 with no final XOR, so a returned value can be passed to
                // Calculate(crc, value) to continue over further bytes.
                UInt16 result = 0;
                for (int i = offset; i < offset + length; i++)
                    result = Calculate(result, buffer[i]);

                return result;
            }
        }

        public UInt16 Calculate(UInt16 crc, byte value)
        {
            // One reflected step: the low byte of crc XOR value picks the entry, and crc moves
            // down eight bits; crc 0 with value 0x80 gives _Table[0x80].
            return (UInt16)(_Table[(crc ^ value) & 0xff] ^ (crc >> 8));
        }


        /// <summary>
        /// Each entry is its index run through eight shift-right steps, XORing the polynomial
        /// whenever the bit shifted out is 1. For index 0x80, seven steps shift it to 0x0001 with
        /// no XOR, and the eighth yields the polynomial itself, so table[0x80] is 0x8408 for CCITT.
        /// </summary>
        private static UInt16[] BuildTable(Polynom polynom)
        {
            UInt16 polynom16 = (UInt16)polynom;
            UInt16[] table = new UInt16[0x0100];

            for (UInt16 i = 0x0000; i < table.Length; i++)
            {
                UInt16 c = i;
                for (int j = 0; j < 8; j++)
                    c = (UInt16)((c >> 1) ^ (((c & 0x0001) == 0x0001) ? polynom16 : 0x0000));

                table[i] = c;
            }

            return table;
        }
    }
}
