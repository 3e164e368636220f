namespace LANTAVEX.CRC
{
    /// <summary>
    /// Values are the bit-reversed 16-bit polynomials used by the reflected table. DNP is only a
    /// marker value selecting the fixed table.
    /// </summary>
    public enum Polynom
    {
        CCITT = 0x8408,
        IBM = 0xA001,
        SCSI = 0xEDD1,
        DNP = 1
    }

    /// <summary>
    /// Полиномы, используемые по умолчанию.
    /// </summary>
    public static class Polynoms
    {
        /// <summary>
        /// The polynomial that CRC16 takes when none is given.
        /// </summary>
        public const Polynom Default = Polynom.CCITT;
    }
}
