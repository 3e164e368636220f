using System;

namespace LANTAVEX.Streams.ValueStreams
{
    public static class TimeStampHelper
    {
        /// <summary>
        /// Works on integer ticks, and the divider must be non-zero. Because % keeps the sign of
        /// the dividend, a negative timeStamp moves toward zero rather than down: -7 with divider 5
        /// gives -5.
        /// </summary>
        public static long FloorTimeStamp(long timeStamp, int divider)
        {
            return timeStamp - timeStamp % divider;
        }

        /// <summary>
        /// For positive input it rounds up to the next multiple, so 12 with divider 5 gives 15.
        /// Exact multiples are returned as they are. A negative timeStamp gives a non-negative rest
        /// only when it is a multiple, so -7 with divider 5 gives 0.
        /// </summary>
        public static long CeilingTimeStamp(long timeStamp, int divider)
        {
            long rest = timeStamp % divider;
            if (rest == 0)
                return timeStamp;
            else
                return timeStamp - rest + divider;
        }
        
        /// <summary>
        /// Округлить до ближайшего целого вниз.
        /// </summary>
        /// <param name="timeStamp">Исходная временная метка с целевым типом переданного значения(long, decimal и т.п.).</param>
        /// <param name="divider">Делитель.</param>
        /// <param name="timeStampOffset">Сдвиг. Временные метки "подышат" на это значение.</param>
        /// <returns>Округленное значение.</returns>
        public static decimal FloorTimeStamp(decimal timeStamp, double divider, double timeStampOffset = 0)
        {
            // The offset is taken away before rounding and added back afterwards, so the grid
            // points sit at offset + k*divider. With divider 10 and offset 3, 17 floors to 13. A
            // divider that is not exact in decimal, such as 0.1 as a double, carries its
            // conversion error into the result.
            return (decimal) Math.Floor((timeStamp - (decimal) timeStampOffset) / (decimal) divider) * (decimal) divider + (decimal) timeStampOffset;
        }

        /// <summary>
        /// Округлить до ближайшего целого вверх.
        /// </summary>
        /// <param name="timeStamp">Исходная временная метка с целевым типом переданного значения(long, decimal и т.п.).</param>
        /// <param name="divider">Делитель.</param>
        /// <param name="timeStampOffset">Сдвиг. Временные метки "подышат" на это значение.</param>
        /// <returns>Округленное значение.</returns>
        public static decimal CeilingTimeStamp(decimal timeStamp, double divider, double timeStampOffset = 0)
        {
            return (decimal) Math.Ceiling((timeStamp - (decimal) timeStampOffset) / (decimal) divider) * (decimal) divider + (decimal) timeStampOffset;
        }

        /// <summary>
        /// Округлить до ближайшего целого.
        /// </summary>
        /// <param name="timeStamp">Исходная временная метка с целевым типом переданного значения(long, decimal и т.п.).</param>
        /// <param name="divider">Делитель.</param>
        /// <param name="timeStampOffset">Сдвиг. Временные метки "подышат" на это значение.</param>
        /// <returns>Округленное значение.</returns>
        public static decimal RoundTimeStamp(decimal timeStamp, double divider, double timeStampOffset = 0)
        {
            // Math.Round on decimal uses banker's rounding, so a value exactly halfway goes to the
            // even step. With divider 10, 15 gives 20 and 25 also gives 20.
            return (decimal) Math.Round((timeStamp - (decimal) timeStampOffset) / (decimal) divider) * (decimal) divider + (decimal) timeStampOffset;
        }

        /// <summary>
        /// Округлить до ближайшего целого вниз.
        /// </summary>
        /// <param name="value">Исходное число.</param>
        /// <param name="divider">Делитель.</param>
        /// <returns>Округленное значение.</returns>
        public static decimal Floor(decimal value, double divider)
        {
            return (decimal) Math.Floor(value / (decimal) divider) * (decimal) divider;
        }

        /// <summary>
        /// Округлить до ближайшего целого вверх.
        /// </summary>
        /// <param name="value">Исходное число.</param>
        /// <param name="divider">Делитель.</param>
        /// <returns>Округленное значение.</returns>
        public static decimal Ceiling(decimal value, double divider)
        {
            return (decimal) Math.Ceiling(value / (decimal) divider) * (decimal) divider;
        }

        /// <summary>
        /// Округлить до ближайшего целого.
        /// </summary>
        /// <param name="value">Исходное число.</param>
        /// <param name="divider">Делитель.</param>
        /// <returns>Округленное значение.</returns>
        public static decimal Round(decimal value, double divider)
        {
            // Same banker's rounding as RoundTimeStamp, but with no offset, so the grid always
            // passes through zero.
            return (decimal) Math.Round(value / (decimal) divider) * (decimal) divider;
        }
    }
}
