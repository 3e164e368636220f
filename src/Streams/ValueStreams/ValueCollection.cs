/*
 * Holds samples of one signal over a time range as a list of gap-free sections that share one
 * step. Trim and the subcollection requests first snap their bounds to the step grid, shifted by
 * TimeStampOffset, then cut sections with ValueSection.Trim. Values can be read as one flat array,
 * as a lazy sequence, or as time-stamped points.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANTAVEX.Streams.ValueStreams
{
    /// <summary>
    /// Класс, отражающий неразрывный набор значений на определенном временном промежутке.
    /// Имеет следующие атрибуты: Начало, конец, длина, средний шаг, набор значений. 
    /// </summary>
    public class ValueCollection
    {
        public List<ValueSection> Sections { get; } = new List<ValueSection>();
        public double ValueStep { get; }
        public int ValuesCount => Sections.Count == 0 ? 0 : Sections.Sum(s => s.Values.Length);

        /// <summary>
        /// The constructor and Trim set these bounds; they are not derived from the sections, so
        /// they can differ from the first and last section stamps.
        /// </summary>
        public decimal BeginTimeStamp { get; private set; }
        public decimal EndTimeStamp { get; private set; }

        public decimal Duration => EndTimeStamp - BeginTimeStamp;
        public double TimeStampOffset { get; }

        public ValueCollection(decimal beginTimeStamp, decimal endTimeStamp, double valueStep, double timeStampOffset = 0)
        {
            this.BeginTimeStamp = beginTimeStamp;
            this.EndTimeStamp = endTimeStamp;
            this.ValueStep = valueStep;
            this.TimeStampOffset = timeStampOffset;
        }

        public ValueSection AddSection(int length, decimal beginTimeStamp)
        {
            ValueSection section = new ValueSection(length, beginTimeStamp, this.ValueStep);
            this.Sections.Add(section);
            return section;
        }

        public void AddSection(ValueSection section)
        {
            this.Sections.Add(section);
        }
        
        /// <summary>
        /// Both bounds are snapped to the step grid before trimming. Only the first and last
        /// sections are cut, so the inner sections must already lie inside the range. If a Trim
        /// returns null because a section falls outside the range, that section is dropped.
        /// </summary>
        public void Trim(decimal beginTimeStamp, decimal endTimeStamp)
        {
            // Example with step 10 and offset 0: a requested begin of 14 snaps to 10, and 16 snaps
            // to 20.
            beginTimeStamp = TimeStampHelper.RoundTimeStamp(beginTimeStamp, ValueStep, TimeStampOffset);
            endTimeStamp = TimeStampHelper.RoundTimeStamp(endTimeStamp, ValueStep, TimeStampOffset);
            if(this.Sections.Count > 0)
            {
                this.Sections[0] = this.Sections[0].Trim(beginTimeStamp, endTimeStamp);
                // The null-conditional covers the single-section case, where this entry is the one
                // just trimmed at index 0 and may already be null.
                this.Sections[this.Sections.Count-1] = this.Sections[this.Sections.Count - 1]?.Trim(beginTimeStamp, endTimeStamp);
                this.Sections.RemoveAll(s => s == null);
            }

            this.BeginTimeStamp = beginTimeStamp;
            this.EndTimeStamp = endTimeStamp;
        }

        public double[] GetValues()
        {
            int offset = 0;
            double[] result = new double[ValuesCount];
            for(int i = 0; i < Sections.Count; i++)
            {
                // Buffer.BlockCopy counts in bytes, so both the copy size and the running offset
                // are scaled by sizeof(double).
                Buffer.BlockCopy(Sections[i].Values, 0, result, offset, Sections[i].Values.Length * sizeof(double));
                offset += Sections[i].Values.Length * sizeof(double);
            }
            return result;
        }

        public ValueCollection GetSubcollection(decimal beginTimeStamp, decimal endTimeStamp)
        {
            beginTimeStamp = TimeStampHelper.RoundTimeStamp(beginTimeStamp, ValueStep, TimeStampOffset);
            endTimeStamp = TimeStampHelper.RoundTimeStamp(endTimeStamp, ValueStep, TimeStampOffset);
            return InternalGetSubcollection(beginTimeStamp, endTimeStamp);
        }

        public ValueCollection GetSubcollection(decimal beginTimeStamp, int valuesCount)
        {
            beginTimeStamp = TimeStampHelper.RoundTimeStamp(beginTimeStamp, ValueStep, TimeStampOffset);
            // The end stamp is the position of the last requested value, so valuesCount 5 with
            // step 10 starting at 100 covers 100 to 140.
            return InternalGetSubcollection(beginTimeStamp, beginTimeStamp + (decimal) ((valuesCount - 1) * ValueStep));
        }

        private ValueCollection InternalGetSubcollection(decimal beginTimeStamp, decimal endTimeStamp)
        {
            // The requested range must lie within this collection's stored bounds; otherwise
            // ArgumentException is thrown.
            if (!(beginTimeStamp <= endTimeStamp && beginTimeStamp >= BeginTimeStamp && endTimeStamp <= EndTimeStamp))
                throw new ArgumentException();

            ValueCollection result = new ValueCollection(beginTimeStamp, endTimeStamp, ValueStep, TimeStampOffset);
            int i = 0;
            // Skips sections that end before the range. This relies on the sections being stored
            // in time order.
            while(i < Sections.Count && Sections[i].EndTimeStamp < beginTimeStamp)
            {
                i++;
            }

            for(; i < Sections.Count; i++)
            {
                ValueSection section = Sections[i].Trim(beginTimeStamp, endTimeStamp);
                // The first section lying past the range end stops the copy, so later sections are
                // not examined.
                if (section == null)
                    break;
                result.AddSection(section);
            }
            return result;
        }

        public IEnumerable<double> GetCollection()
        {
            foreach(ValueSection section in Sections)
            {
                foreach(double d in section.Values)
                {
                    yield return d;
                }
            }
        }

        public IEnumerable<TimeStampPoint> GetPointsCollection()
        {
            for(int i = 0; i < Sections.Count; i++)
            {
                for(int j = 0; j < Sections[i].Values.Length; j++)
                {
                    // Each point's stamp is its section's begin plus j steps, truncated to long.
                    // For example, begin 100, step 2.5 and j 3 give 107.
                    yield return new TimeStampPoint((long) (Sections[i].BeginTimeStamp + (decimal) (ValueStep * j)), Sections[i].Values[j]);
                }
            }
        }
    }
}
