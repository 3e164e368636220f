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
    }
}
