/*
 * Stores points on a fixed XStep grid, so the binary file holds only Y values and each X is
 * derived from its section's XMin and position. Each sections-file record is two longs: the point
 * count and the section's start, given as a number of steps from XMin. The base class's open and
 * close paths call these overrides. A write snaps X to the grid. If X lies more than one step past
 * the last section's XMax, a new section and with it a gap slot begins; otherwise the value is
 * appended as the next grid point.
 */
using System;
using LANTAVEX.IO.Hierarchy.Entries;
using LANTAVEX.IO.Streams;
using LANTAVEX.Packets;
using System.Linq;
using System.Runtime.Serialization;
using LANTAVEX.Serialization;
using LANTAVEX.Streams.ValueStreams;

namespace LANTAVEX.IO.Files.Proj.Entries
{
    [DataContract]
    public class RegularPointCollection<T> : PointCollection<T>, IRegularPointStream<T>
    {
        /// <summary>
        /// Records are Y values only, so the count is the file size divided by YSize, plus one slot
        /// per gap.
        /// </summary>
        public override long Length => Sections.Any() ? BinFile.Size / YSize + Sections.Count - 1 : 0;

        [DataMember]
        public double XStep { get; private set; }

        #region Constructors

        private RegularPointCollection() { }

        public RegularPointCollection(IFolderEntry folder, string name, double xStep) : base(folder, name)
        {
            XStep = xStep;
        }

        #endregion

        #region Methods

        #region Override methods

        protected override void SerializeSections()
        {
            // Written from the start; the second long is the section's step count from XMin.
            for (int i = 0; i < Sections.Count; i++)
            {
                SectionsFile.Write(i * 2 * sizeof(long), LANTAVEXHelper.ToByteArray(Sections[i].PointsCount));
                SectionsFile.Write((i * 2 + 1) * sizeof(long), LANTAVEXHelper.ToByteArray((long)Math.Round((Sections[i].XMin - XMin) / (decimal)XStep)));
            }
        }

        protected override void DeserializeSections()
        {
            // Record stride: the count followed by the step offset, both read back below as longs.
            var sectionLength = Serializer.GetTypeByteLength(typeof(long)) + Serializer.GetTypeByteLength(typeof(double));
            var buffer = new byte[sectionLength];

            long minIndex = 0;
            for (long i = 0; i < SectionsFile.Size - 1; i += sectionLength)
            {
                var length = SectionsFile.Read(i, buffer, 0, buffer.Length);
                if (length != sectionLength)
                    throw new Exception("Во время десериализации секций произошла ошибка.");

                var pointsCount = (long)LANTAVEXHelper.FromByteArray(buffer, 0, Serializer.GetTypeByteLength(typeof(long)), typeof(long));
                var xOffset = (long)LANTAVEXHelper.FromByteArray(buffer, Serializer.GetTypeByteLength(typeof(long)), Serializer.GetTypeByteLength(typeof(long)), typeof(long));
                Sections.Add(new PointCollectionSection(pointsCount, minIndex, Sections.Sum(s => s.PointsCount)));
                // Example: XMin 100, XStep 0.5, a stored offset of 4 and 3 points give a section
                // running from 102 to 103.
                Sections.Last().XMin = XMin + (decimal)(xOffset * XStep);
                Sections.Last().XMax = (XMin + (decimal)(xOffset * XStep)) + (decimal)((pointsCount - 1) * XStep);

                minIndex += pointsCount + 1;
            }
        }

        #endregion

        #region Read

        /// <summary>
        /// A section's values are contiguous in the file, so the whole range is read in one call
        /// and deserialized as a T array. X starts at the section's XMin plus the index offset
        /// times XStep and grows by XStep per point.
        /// </summary>
        protected override Point<decimal, T>[] Read(int sectionIdx, long minPointIdx, long maxPointIdx)
        {
            var totalPointLength = maxPointIdx - minPointIdx + 1;

            if (totalPointLength <= 0)
                throw new Exception("Во время чтения возникла ошибка.");

            var points = new Point<decimal, T>[totalPointLength];
            var section = Sections[sectionIdx];

            var bytes = new byte[totalPointLength * YSize];
            var offset = Sections[sectionIdx].GetFilePointIndex(minPointIdx) * YSize;
            var length = BinFile.Read(offset, bytes, 0, bytes.Length);

            if (length != bytes.Length)
                throw new Exception("Во время чтения возникла ошибка.");

            var values = (Array)LANTAVEXHelper.FromByteArray(bytes, 0, bytes.Length, typeof(T).MakeArrayType());

            var x = section.XMin + (decimal)((minPointIdx - section.MinIndex) * XStep);
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new Point<decimal, T>(x, (T)values.GetValue(i));
                x += (decimal)XStep;
            }

            return points;
        }

        protected override long XToIndex(decimal x, int sectionIdx, Rounding rounding)
        {
            var section = Sections[sectionIdx];

            // Computed arithmetically instead of by search. Example: MinIndex 4, XMin 102, XStep
            // 0.5 and x 103.2 give 4 + 2.4 = 6.4, so Ceiling returns 7 and Floor returns 6.
            var idx = section.MinIndex + (x - section.XMin) / (decimal)XStep;

            switch (rounding)
            {
                case Rounding.Ceiling:
                    return (long)Math.Ceiling(idx);
                case Rounding.Floor:
                    return (long)Math.Floor(idx);
                default:
                    throw new NotSupportedException();
            }
        }

        #endregion

        public override void Write(decimal x, object y)
        {
            if (!(y is T))
                throw new ArgumentException($"Ошибка записи: ожидаемый тип данных \"{typeof(T)}\", фактический тип данных \"{y.GetType()}\".");

            // X is snapped to the XStep grid by TimeStampHelper.Round before any comparison.
            x = TimeStampHelper.Round(x, XStep);

            // The first write fixes XMin and opens the first section. Later, an X more than one
            // step past the last XMax opens a new section. Any other X, even an earlier one, is
            // appended as the next grid point, and its value is not otherwise used. Example: with
            // XMax 103 and step 0.5, X 103.5 continues the section and X 104 starts a new one.
            if (Sections.Count == 0)
            {
                XMin = x;
                AddSection(x);
            }
            else if (Sections.Last().XMax + (decimal)XStep < x)
                AddSection(x);

            var bytes = LANTAVEXHelper.ToByteArray(y);
            BinFile.Append(bytes);

            Sections.Last().PointsCount++;
            // XMax is derived from the point count, not from x.
            Sections.Last().XMax = Sections.Last().XMin + (decimal)((Sections.Last().PointsCount - 1) * XStep);
        }

        /// <summary>
        /// Batch form of Write. On return, x holds the X of the first stored value: the snapped
        /// input when a section is opened, or XMax plus one step when appending. newSectionCreated
        /// stays false for the very first section.
        /// </summary>
        public void Write(ref decimal x, Array values, out bool newSectionCreated)
        {
            if (values.GetType().GetElementType() != typeof(T))
                throw new ArgumentException($"Ошибка записи: ожидаемый тип данных \"{typeof(T)}\", фактический тип данных \"{values.GetType().GetElementType()}\".");

            x = TimeStampHelper.Round(x, XStep);

            if (Sections.Count == 0)
            {
                XMin = x;
                AddSection(x);
                newSectionCreated = false;
            }
            else if (Sections.Last().XMax + (decimal)XStep < x)
            {
                AddSection(x);
                newSectionCreated = true;
            }
            else
            {
                x = Sections.Last().XMax + (decimal)XStep;
                newSectionCreated = false;
            }

            var bytes = LANTAVEXHelper.ToByteArray(values);
            BinFile.Append(bytes, 0, bytes.Length);

            // The values are appended as one block, so XMax moves by values.Length steps.
            Sections.Last().PointsCount += values.Length;
            Sections.Last().XMax = Sections.Last().XMin + (decimal)((Sections.Last().PointsCount - 1) * XStep);
        }

        #endregion
    }
}
