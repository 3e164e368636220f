using System;

namespace LANTAVEX.CRC
{
    /// <summary>
    /// Реализует 16-ти битный алгоритм вычисления контрольной суммы CRC.
    /// </summary>
    public class CRC16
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
        /// <summary>
        /// Выполняет инициализацию нового экземпляра класса CrcCheckSum
        /// с использованием указанного полинома.
        /// </summary>
        /// <param name="polynom">Полином, который необходимо использовать для расчета.</param>
        public CRC16(Polynom polynom)
        {
            Polynom = (ushort)polynom;
            CalcCrcTable();
        }
        #endregion

        #region Методы
        /// <summary>
        /// Вычисляет предрасчитанные crc-значения для всех возможных байтовых комбинаций
        /// и заполняет ими crc-карту.
        /// </summary>
        void CalcCrcTable()
        {
            for (int t = 0; t < 256; t++)
            {
                ushort crc = 0x0000;
                ushort b = (ushort)t;
                for (ushort j = 0x80; j > 0; j >>= 1)
                {
                    ushort bit = (ushort)(crc & 0x8000);
                    if ((b & j) != 0)
                    {
                        if (bit == 0) bit = 1; else bit = 0;
                    }
                    crc <<= 1;
                    if (bit != 0) crc ^= Polynom;
                }
                CrcTable[t] = crc;
            }
        }
        /// <summary>
        /// Поразрядно вычисляет контрольную сумму c использованием crc-карты.
        /// </summary>
        /// <param name="buffer">Буфер, из которого осуществляется чтение.</param>
        /// <param name="offset">Смещение от начала буфера.</param>
        /// <param name="count">Количество читаемых байтов. Если значение параметра равно -1,
        /// чтение осуществляется со смещения до конца буфера.</param>
        /// <returns>Вычисленная контрольная сумма.</returns>
        public ushort Calculate(byte[] buffer, int offset, int count)
        {
            int bufLen = buffer.Length;
            if (count == -1) count = bufLen - offset;

            if (offset >= bufLen || offset < 0)
                throw new ArgumentException("Аргумент не может быть отрицательным", "offset");
            if (count < 0)
                throw new ArgumentException("Аргумент не может быть отрицательным", "count");
            if (count + offset > bufLen)
                throw new InvalidOperationException("Запрошено больше байтов, чем есть в буффере");

            ushort crc = 0;
            while (count-- > 0)
            {
                byte bt = buffer[offset++];
                crc = (ushort)((crc << 8) ^ CrcTable[(crc >> 8) ^ bt]);
            }
            return crc;
        }
        /// <summary>
        /// Вычисляет контрольную сумму с использованием crc-карты.
        /// </summary>
        /// <param name="value">Массив байтов, для которых следует вычислить контрольную сумму.</param>
        /// <returns>Вычисленная контрольная сумма.</returns>
        public ushort Calculate(byte[] value)
        {
            return Calculate(value, 0, value.Length);
        }
        /// <summary>
        /// Поразрядно вычисляет контрольную сумму.
        /// </summary>
        /// <param name="value">Массив байтов, для которых следует вычислить контрольную сумму.</param>
        /// <returns>Вычисленная контрольная сумма.</returns>
        public ushort SlowlyCalculate(byte[] value)
        {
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
