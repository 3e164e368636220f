using System;

namespace LANTAVEX.CRC
{
    /// <summary>
    /// Реализует 16-ти битный алгоритм вычисления контрольной суммы CRC.
    /// </summary>
    public partial class CRC16
    {
        #region Поля и Свойства
        /// <summary>
        /// Карта предрасчитанных crc-значений.
        /// </summary>
        public readonly ushort[] CrcTable = new ushort[256];
        /// <summary>
        /// Полином, используемый для расчета.
        /// </summary>
        public readonly ushort Polynom;
#endregion

        #region Конструкторы
        /// <summary>
        /// Выполняет инициализацию нового экземпляра класса CrcCheckSum
        /// с использованием полинома по умолчанию.
        /// </summary>
        public CRC16()
            : this(Polynoms.Default)
        {
        }
        #endregion

        #region Методы
        /// <summary>
        /// Вычисляет предрасчитанные crc-значения для всех возможных байтовых комбинаций
        /// и заполняет ими crc-карту.
        /// </summary>
        void CalcCrcTable()
        {
            // Each entry runs the same bitwise loop as SlowlyCalculate for the single byte t,
            // starting from 0. Example: CrcTable[0] is 0, and CrcTable[1] equals Polynom, since
            // only the last data bit is set.
            for (int t = 0; t < 256; t++)
            {
                ushort crc = 0x0000;
                ushort b = (ushort)t;
                // j walks from 0x80 down to 0x01, so the data bits are fed most significant first.
                for (ushort j = 0x80; j > 0; j >>= 1)
                {
                    // The feedback bit is the outgoing top bit of crc, flipped when the data bit
                    // is set.
                    ushort bit = (ushort)(crc & 0x8000);
                    if ((b & j) != 0)
                    {
                        if (bit == 0) bit = 1; else bit = 0;
                    }
                    // The shift comes before the XOR, and the dropped top bit has already been
                    // saved in bit.
                    crc <<= 1;
                    if (bit != 0) crc ^= Polynom;
                }
                CrcTable[t] = crc;
            }
        }
        /// <summary>
        /// Вычисляет контрольную сумму с использованием crc-карты.
        /// </summary>
        /// <param name="value">Массив байтов, для которых следует вычислить контрольную сумму.</param>
        /// <returns>Вычисленная контрольная сумма.</returns>
        public ushort Calculate(byte[] value)
        {
            // A null value throws here, before any work is delegated.
            return Calculate(value, 0, value.Length);
        }
        /// <summary>
        /// Поразрядно вычисляет контрольную сумму.
        /// </summary>
        /// <param name="value">Массив байтов, для которых следует вычислить контрольную сумму.</param>
        /// <returns>Вычисленная контрольная сумма.</returns>
        public ushort SlowlyCalculate(byte[] value)
        {
            // The start value is 0 and there is no final XOR, so an empty array gives 0. The
            // result must equal Calculate for the same bytes.
            ushort check_sum = 0;
            for (int i = 0; i < value.Length; ++i)
            {
                byte msg = value[i];
                for (int j = 0x80; j != 0; j >>= 1)
                {
                    int bit = check_sum & 0x8000;
                    if ((msg & j) != 0)
                    {
                        if (bit != 0)
                            bit = 0;
                        else
                            bit = 1;
                    }
                    // A compound shift on ushort truncates to 16 bits, so bit 15 falls off after
                    // being saved in bit.
                    check_sum <<= 1;
                    if (bit != 0)
                        check_sum ^= Polynom;
                }
            }
            return check_sum;
        }
        #endregion
    }
}
