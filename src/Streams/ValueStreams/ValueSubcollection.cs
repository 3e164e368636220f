using System.Collections.Generic;

namespace LANTAVEX.Streams.ValueStreams
{
    /// <summary>
    /// A list of values on a fixed integer grid, built by thinning a source rate down to ValueRate.
    /// </summary>
    public class ValueSubcollection
    {
        public int SourceValueRate { get; }

        /// <summary>
        /// Количество значений в секунду.
        /// </summary>
        public int ValueRate { get; }

        /// <summary>
        /// Уровень прореживания.
        /// </summary>
        public int DecimationLevel => SourceValueRate / ValueRate;

        public List<double> Values { get; } = new List<double>();

        /// <summary>
        /// Шаг по времени.
        /// </summary>
        public int ValueStep => 10000000 / ValueRate;

        /// <summary>
        /// Временная метка первого значения из набора.
        /// </summary>
        public long BeginTimeStamp { get; }

        /// <summary>
        /// With no values the collection has zero length, and End equals Begin.
        /// </summary>
        public long EndTimeStamp => Values.Count > 0 ? (BeginTimeStamp + (long)(Values.Count - 1) * ValueStep) : BeginTimeStamp;

        public long Duration => EndTimeStamp - BeginTimeStamp;

        public ValueSubcollection(int sourceValueRate, int valueRate, long beginTimeStamp)
        {
            this.SourceValueRate = sourceValueRate;
            this.ValueRate = valueRate;
            this.BeginTimeStamp = beginTimeStamp;
        }
    }
}
