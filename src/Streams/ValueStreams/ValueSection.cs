/*
 * Stores one gap-free run of samples taken at a fixed step from a begin stamp, with the end stamp
 * derived from the count. A section is either created empty with a length and filled through
 * AddValues, or created around an existing array. AddValues appends integer arrays converted to
 * double. Trim returns a new section restricted to a time range, or null when there is no overlap.
 */
using System;

namespace LANTAVEX.Streams.ValueStreams
{
    /// <summary>
    /// Непрерывный энкапсулированный набор значений одного сигнала, снятых в одинаковые моменты времени.
    /// </summary>
    public class ValueSection
    {
        public decimal BeginTimeStamp { get; }
        /// <summary>
        /// With begin 0, step 10 and 5 values, the end is 40, which is the stamp of the last value.
        /// </summary>
        public decimal EndTimeStamp => BeginTimeStamp + (decimal) ((Values.Length - 1) * ValueStep);
        public decimal Duration => EndTimeStamp - BeginTimeStamp;
        public double[] Values { get; }
        public double ValueStep { get; }

        /// <summary>
        /// The next write position for AddValues, kept across calls so that successive arrays are
        /// appended. Writing past Values.Length throws IndexOutOfRangeException.
        /// </summary>
        private int idx = 0;

        public ValueSection(int length, decimal beginTimeStamp, double valueStep)
        {
            this.BeginTimeStamp = beginTimeStamp;
            this.ValueStep = valueStep;
            Values = new double[length];
        }

        public ValueSection(double[] values, decimal beginTimeStamp, double valueStep)
        {
            this.BeginTimeStamp = beginTimeStamp;
            this.ValueStep = valueStep;
            Values = values;
        }

        public void AddValues(Array values)
        {
            Type type = values.GetType();
            if(type == typeof(ushort[]))
            {
                var arr = (ushort[]) values;
                for (int i = 0; i < arr.Length; i++, idx++)
                    Values[idx] = arr[i];
            }
            else if(type == typeof(short[]))
            {
                var arr = (short[])values;
                for (int i = 0; i < arr.Length; i++, idx++)
                    Values[idx] = arr[i];
            }
            else if(type == typeof(uint[]))
            {
                var arr = (uint[])values;
                for (int i = 0; i < arr.Length; i++, idx++)
                    Values[idx] = arr[i];
            }
            else if(type == typeof(int[]))
            {
                var arr = (int[])values;
                for (int i = 0; i < arr.Length; i++, idx++)
                    Values[idx] = arr[i];
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        public ValueSection Trim(decimal beginTimeStamp, decimal endTimeStamp)
        {
            if (!IsIntersect(beginTimeStamp, endTimeStamp))
                return null;

            int skip = 0;
            int tail = 0;

            // Example: with begin 0, step 10 and five values, Trim(20, 30) gives skip 2 and tail
            // 1, producing a two-value section that starts at 20.
            if (beginTimeStamp > this.BeginTimeStamp)
                skip = (int)Math.Round((beginTimeStamp - this.BeginTimeStamp) / (decimal) this.ValueStep);

            if (endTimeStamp < this.EndTimeStamp)
                tail = (int)Math.Round((this.EndTimeStamp - endTimeStamp) / (decimal) this.ValueStep);

            // The copy is made in bytes, so the offset and count are scaled by sizeof(double).
            double[] newValues = new double[Values.Length - skip - tail];
            Buffer.BlockCopy(Values, skip * sizeof(double), newValues, 0, newValues.Length * sizeof(double));
            return new ValueSection(newValues, (BeginTimeStamp + (decimal) (skip * ValueStep)), ValueStep);
        }

        public bool IsIntersect(decimal beginTimeStamp, decimal endTimeStamp)
        {
            // Touching bounds count as intersecting, so a range ending exactly at BeginTimeStamp
            // still yields a one-value section.
            if (beginTimeStamp > EndTimeStamp || endTimeStamp < BeginTimeStamp)
                return false;
            return true;
        }
    }
}
