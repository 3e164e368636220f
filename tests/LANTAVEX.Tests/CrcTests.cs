/*
 * Checks CRC16 against check values for several polynomials and checks that its range, running and
 * table forms agree; CRC32 is checked to accept only whole 32-bit words inside the buffer.
 */
using System;
using System.Text;
using LANTAVEX.CRC;
using Xunit;

namespace LANTAVEX.Tests
{
    public class CrcTests
    {
        private static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

        [Fact]
        public void CrcChecksums()
        {
            // Published check values: CRC-16/KERMIT, CRC-16/ARC, CRC-16/EN-13757 and the STM32 CRC-32.
            Assert.Equal(0x2189, new CRC16().Calculate(Check));
            Assert.Equal(0xBB3D, new CRC16(Polynom.IBM).Calculate(Check));
            Assert.Equal(0xC2B7, new CRC16(Polynom.DNP).Calculate(Check));
            Assert.Equal(0xDF8A8A2Bu, CRC32.Calculate(new byte[] { 0x78, 0x56, 0x34, 0x12 }, 0, 4));
        }

        [Fact]
        public void Crc16RangeChainAndTable()
        {
            var scsi = new CRC16(Polynom.SCSI);
            var framed = new byte[Check.Length + 2];
            Check.CopyTo(framed, 1);
            // The offset overload must skip the leading pad byte and stop before the trailing one.
            Assert.Equal(scsi.Calculate(Check), scsi.Calculate(framed, 1, Check.Length));

            // Folding one byte at a time from 0 gives the same result as the whole buffer, so a
            // running CRC can be carried across pieces.
            ushort chained = 0;
            foreach (byte b in Check)
                chained = scsi.Calculate(chained, b);
            Assert.Equal(scsi.Calculate(Check), chained);

            // The MSB-first table and the bitwise SlowlyCalculate use the same polynomial value.
            var crc = new CRC16(Polynom.IBM);
            Assert.Equal(0xA001, crc.CrcTable[1]);
            // Feeding {1, 0} bit by bit must equal one table step: byte 1 from a zero state gives
            // CrcTable[1], then byte 0 shifts that left by 8 and XORs the entry picked by its high
            // byte.
            Assert.Equal((ushort)((crc.CrcTable[1] << 8) ^ crc.CrcTable[crc.CrcTable[1] >> 8]), crc.SlowlyCalculate(new byte[] { 1, 0 }));
        }

        [Fact]
        public void Crc32TakesWholeWordsInsideTheBuffer()
        {
            // Six bytes is not a whole number of words, and offset 8 leaves no word inside an
            // 8-byte buffer.
            Assert.Throws<ArgumentException>(() => CRC32.Calculate(new byte[8], 0, 6));
            Assert.Throws<ArgumentException>(() => CRC32.Calculate(new byte[8], 8, 4));
            Assert.Equal(CRC32.Calculate(new byte[4], 0, 4), CRC32.Calculate(new byte[8], 4, 4));
        }
    }
}
