/*
 * Stores an X-ordered series of (decimal X, T Y) points on disk, split into sections separated by
 * gaps. Each point is appended to a binary file as its X offset from XMin, stored as a double,
 * followed by the serialized Y. A second file holds one long per section with its point count, and
 * the section index ranges and X bounds are rebuilt from it on open. Logical indices give each gap
 * between sections one empty slot, so a section's logical index minus the number of sections
 * before it is its record number in the binary file. Reads map X to logical indices by binary
 * search, first over sections and then over points, and ReadExact returns gap slots as empty
 * points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using LANTAVEX.IO.Hierarchy;
using LANTAVEX.IO.Hierarchy.Entries;
using LANTAVEX.IO.Streams;
using LANTAVEX.IO.Streams.Processing;
using LANTAVEX.Packets;
using LANTAVEX.Serialization;

namespace LANTAVEX.IO.Files.Proj.Entries
{
    [DataContract]
    public class PointCollection<T> : ProjectEntry, IPointStream<T>
    {
        #region Static & Const

        /// <summary>
        /// Both side files sit next to the JSON entry file and share its base name, so they can be
        /// found again by name on open.
        /// </summary>
        private string BinFileName => Name + FileExtensions.Binary;
        private string SectionsFileName => Name + "_sections" + FileExtensions.Binary;
        /// <summary>
        /// Size of one record in the binary file: the double X offset followed by the Y value.
        /// </summary>
        protected int PointSize => XSize + YSize;

        #endregion

        #region Variables

        protected readonly int XSize = Serializer.GetTypeByteLength(typeof(double));
        protected readonly int YSize = Serializer.GetTypeByteLength(typeof(T));
        /// <summary>
        /// Kept in ascending X and index order, which the binary searches below rely on.
        /// </summary>
        protected readonly List<PointCollectionSection> Sections = new List<PointCollectionSection>();

        /// <summary>
        /// X of the last written point; Write requires each new X to be greater than it.
        /// </summary>
        private decimal _lastPointX = 0;
        /// <summary>
        /// Null after a gap is written, which makes the next non-null Write open a new section.
        /// </summary>
        private object _lastPointY = null;

        protected IFileEntry BinFile;
        protected IFileEntry SectionsFile;

        #endregion

        #region Properties

        /// <summary>
        /// Stored records plus one slot per gap. With sections of 3 and 2 points, Length is 5 + 2 -
        /// 1 = 6: indices 0-2, gap 3, then 4-5.
        /// </summary>
        public virtual long Length => Sections.Any() ? BinFile.Size / PointSize + Sections.Count - 1 : 0;
        public long GapsCount => Sections.Count - 1;
        public long IndexPosition { get; set; }

        [DataMember]
        public decimal XMin { get; protected set; }

        /// <summary>
        /// With no sections this falls back to XMin, so XRange is then zero.
        /// </summary>
        public decimal XMax => Sections.Any() ? Sections.Last().XMax : XMin;
        public double XRange => (double)(XMax - XMin);

        /// <summary>
        /// True only for the numeric primitive types and decimal; ReadValues depends on it.
        /// </summary>
        public bool IsValueStream => new[] { TypeCode.SByte, TypeCode.Byte, TypeCode.Int16, TypeCode.UInt16, TypeCode.Int32, TypeCode.UInt32, TypeCode.Int64, TypeCode.UInt64, TypeCode.Single, TypeCode.Double, TypeCode.Decimal }.Contains(Type.GetTypeCode(typeof(T)));
        public bool CanSeek { get; }

        #endregion

        #region Constructors

        protected PointCollection() { }

        /// <summary>
        /// Creates the JSON entry plus the empty binary and sections files in the same folder.
        /// </summary>
        public PointCollection(IFolderEntry folder, string name) : base(folder, name)
        {
            BinFile = UnderlyingFile.Parent.CreateFile(BinFileName);
            SectionsFile = UnderlyingFile.Parent.CreateFile(SectionsFileName);
        }

        #endregion

        #region Methods

        #region Override methods

        /// <summary>
        /// Open path: JSON deserialization has already restored XMin. Here the side files are
        /// located by name and the sections are rebuilt. _lastPointX is then set to the last stored
        /// X, so appends continue strictly after it.
        /// </summary>
        protected override void Initialize(IFileEntry underlyingFile)
        {
            base.Initialize(underlyingFile);
            BinFile = (IFileEntry)UnderlyingFile.Parent.GetEntry(BinFileName);
            SectionsFile = (IFileEntry)UnderlyingFile.Parent.GetEntry(SectionsFileName);

            DeserializeSections();
            _lastPointX = XMax;
        }

        public override void Close()
        {
            base.Close();
            // Sections are written only for writable entries, after the base class has saved the
            // JSON part.
            if (UnderlyingFile.Mode == OpenMode.ReadWrite)
                SerializeSections();
        }

        protected virtual void SerializeSections()
        {
            // Written from the start, so the file holds each section once however often it is closed.
            for (int i = 0; i < Sections.Count; i++)
                SectionsFile.Write(i * sizeof(long), LANTAVEXHelper.ToByteArray(Sections[i].PointsCount));
        }

        protected virtual void DeserializeSections()
        {
            // Each record is a single long point count, matching what SerializeSections writes.
            var sectionLength = Serializer.GetTypeByteLength(typeof(long));
            var buffer = new byte[sectionLength];

            long minIndex = 0;
            for (long i = 0; i < SectionsFile.Size - 1; i += sectionLength)
            {
                var length = SectionsFile.Read(i, buffer, 0, buffer.Length);

                if (length != sectionLength)
                    throw new Exception("Во время десериализации секций произошла ошибка.");

                var pointsCount = (long)LANTAVEXHelper.FromByteArray(buffer, 0, buffer.Length, typeof(long));
                // The file offset is the sum of earlier counts, while minIndex also counts gap
                // slots. Their difference is therefore the section's position in the list.
                Sections.Add(new PointCollectionSection(pointsCount, minIndex, Sections.Sum(s => s.PointsCount)));

                // Section X bounds are not stored; they are read back from the section's first and
                // last records in the binary file.
                Sections.Last().XMin = IndexToX(minIndex, Sections.Count - 1);
                Sections.Last().XMax = IndexToX(minIndex + pointsCount - 1, Sections.Count - 1);
                // The extra 1 skips the gap slot before the next section.
                minIndex += pointsCount + 1;
            }
        }

        #endregion

        #region Write

        public virtual void Write(decimal x, object y)
        {
            // A null Y stores nothing but marks a gap, so the next point starts a new section.
            if (y == null)
            {
                _lastPointY = null;
                return;
            }

            if (!(y is T))
                throw new ArgumentException($"Ошибка записи: ожидаемый тип данных \"{typeof(T)}\", фактический тип данных \"{y.GetType()}\".");

            // The first point fixes XMin, and every stored X is kept as an offset from it.
            if (Length == 0)
                XMin = x;
            else if (x <= _lastPointX)
                throw new Exception("Запись в середину файла не разрешена.");

            if (_lastPointY == null)
                AddSection(x);
            _lastPointX = x;
            _lastPointY = y;

            Sections.Last().PointsCount++;
            Sections.Last().XMax = x;

            // X is stored as a double offset, so it reads back with double precision rather than
            // decimal.
            var bytes = LANTAVEXHelper.ToByteArray((double)(x - XMin));
            BinFile.Append(bytes, 0, bytes.Length);

            bytes = LANTAVEXHelper.ToByteArray(y);
            BinFile.Append(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// New section index is stored points plus existing sections, which leaves one gap slot
        /// after each earlier section; its points follow the stored ones in the bin file.
        /// </summary>
        protected void AddSection(decimal xMin)
        {
            long storedPoints = Sections.Sum(s => s.PointsCount);
            // The overload taking a decimal starts the section empty, with XMin and XMax both at
            // xMin. For existing sections of 3 and 2 points, the new one gets logical index 7 and
            // file record 5.
            Sections.Add(new PointCollectionSection(storedPoints + Sections.Count, xMin, storedPoints));
        }

        #endregion

        #region Read

        public IPointStreamSection[] GetSections() => Sections.Cast<IPointStreamSection>().ToArray();

        /// <summary>
        /// Returns -1 for an empty collection or an X before the first section. For an X in a gap
        /// or past the end, it returns the slot right after the preceding section, which for the
        /// last section equals Length.
        /// </summary>
        public long XToIndex(decimal x, Rounding rounding)
        {
            if (Length == 0)
                return -1;

            var sectionIdx = XToSectionIndex(x, out var isGap);
            if (isGap)
                return sectionIdx == -1 ? -1 : Sections[sectionIdx].MaxIndex + 1;
            else
                return XToIndex(x, sectionIdx, rounding);
        }

        /// <summary>
        /// Converts to the untyped point form, keeping empty gap points empty.
        /// </summary>
        Point<decimal, object>[] IPointStream.ReadExact(int length) => Array.ConvertAll(ReadExact(length), p => !p.IsEmpty ? new Point<decimal, object>(p.X, p.Y) : new Point<decimal, object>());
        /// <summary>
        /// Throws when the bounds are reversed, and a range that misses the collection yields an
        /// empty array. Otherwise both bounds become indices, the cursor moves to the first, and
        /// the inclusive span between them is read.
        /// </summary>
        public Point<decimal, object>[] Read(decimal xMin, Rounding xMinRounding, decimal xMax, Rounding xMaxRounding)
        {
            if (xMax < xMin)
                throw new ArgumentException();

            if (xMax >= XMin && xMin <= XMax && Length != 0)
            {
                var minIndex = XToIndex(xMin, xMinRounding);
                var maxIndex = XToIndex(xMax, xMaxRounding);

                IndexPosition = minIndex;
                return ((IPointStream)this).ReadExact((int)(maxIndex - minIndex + 1));
            }
            else
                return new Point<decimal, object>[0];
        }

        public Point<decimal, double>[] ReadValues(int length)
        {
            if (!IsValueStream)
                throw new InvalidOperationException();

            return Array.ConvertAll(ReadExact(length), p => !p.IsEmpty ? new Point<decimal, double>(p.X, Convert.ToDouble(p.Y)) : new Point<decimal, double>());
        }

        /// <summary>
        /// Reads length slots from IndexPosition and advances it by the number of slots actually
        /// returned. Parts of the range before index 0 or past Length - 1 are cut off, and gap
        /// slots inside the result stay as default, empty points.
        /// </summary>
        public Point<decimal, T>[] ReadExact(int length)
        {
            if (length < 0)
                throw new ArgumentException(nameof(length));

            if (length == 0 || Length == 0)
                return new Point<decimal, T>[0];

            var minIndex = IndexPosition;
            var maxIndex = IndexPosition + length - 1;

            var minSectionIdx = XIndexToSectionIndex(minIndex, out bool isMinGap);
            var maxSectionIdx = XIndexToSectionIndex(maxIndex, out bool isMaxGap);

            // Both ends fall in the same gap. Either the whole range lies before the first or
            // after the last section, which yields nothing, or it is a single gap slot between
            // sections, returned as one empty point.
            if (minSectionIdx == maxSectionIdx && isMinGap && isMaxGap)
            {
                if (minSectionIdx < 0 || minSectionIdx >= Sections.Count - 1)
                    return new Point<decimal, T>[0];
                // The cursor moves past the gap slot it has read.
                IndexPosition++;
                return new Point<decimal, T>[1];
            }

            // A start that falls in a gap moves to the section after that gap.
            minSectionIdx = isMinGap ? Math.Min(minSectionIdx + 1, Sections.Count - 1) : minSectionIdx;
            minIndex = Math.Max(minIndex, 0);
            maxIndex = Math.Min(maxIndex, Length - 1);

            var totalLength = maxIndex - minIndex + 1;
            IndexPosition += totalLength;

            var points = new Point<decimal, T>[totalLength];
            for (int sectIdx = minSectionIdx; sectIdx <= maxSectionIdx; sectIdx++)
            {
                var section = Sections[sectIdx];

                var minIdx = Math.Max(minIndex, section.MinIndex);
                var maxIdx = Math.Min(maxIndex, section.MaxIndex);

                var buffer = Read(sectIdx, minIdx, maxIdx);
                // Each section's points land at their offset from the first requested index,
                // leaving gap slots untouched.
                for (int i = 0; i < buffer.Length; i++)
                    points[minIdx - minIndex + i] = buffer[i];
            }

            return points;
        }

        private int XIndexToSectionIndex(long xIndex, out bool isGap) => XIndexToSectionIndex(xIndex, 0, Sections.Count - 1, out isGap);
        /// <summary>
        /// Binary search over sections by logical index. When the range shrinks to one section and
        /// the index lies outside it, isGap is set and the section before the index is returned: -1
        /// before the first section, or the last section past the end. Math.Max and Math.Min keep
        /// the range from inverting.
        /// </summary>
        private int XIndexToSectionIndex(long xIndex, int minIdx, int maxIdx, out bool isGap)
        {
            var sectionIdx = (minIdx + maxIdx) / 2;
            var section = Sections[sectionIdx];

            if (xIndex < section.MinIndex)
            {
                if (minIdx == maxIdx)
                {
                    isGap = true;
                    return sectionIdx - 1;
                }

                return XIndexToSectionIndex(xIndex, minIdx, Math.Max(minIdx, sectionIdx - 1), out isGap);
            }
            else if (xIndex > section.MaxIndex)
            {
                if (minIdx == maxIdx)
                {
                    isGap = true;
                    return sectionIdx;
                }

                return XIndexToSectionIndex(xIndex, Math.Min(maxIdx, sectionIdx + 1), maxIdx, out isGap);
            }
            else
            {
                isGap = false;
                return sectionIdx;
            }
        }

        private int XToSectionIndex(decimal x, out bool isGap) => XToSectionIndex(x, 0, Sections.Count - 1, out isGap);
        /// <summary>
        /// Same search as XIndexToSectionIndex, but compared against each section's XMin and XMax.
        /// </summary>
        private int XToSectionIndex(decimal x, int minIdx, int maxIdx, out bool isGap)
        {
            var sectionIdx = (minIdx + maxIdx) / 2;
            var section = Sections[sectionIdx];

            if (x < section.XMin)
            {
                if (minIdx == maxIdx)
                {
                    isGap = true;
                    return sectionIdx - 1;
                }

                return XToSectionIndex(x, minIdx, Math.Max(minIdx, sectionIdx - 1), out isGap);
            }
            else if (x > section.XMax)
            {
                if (minIdx == maxIdx)
                {
                    isGap = true;
                    return sectionIdx;
                }

                return XToSectionIndex(x, Math.Min(maxIdx, sectionIdx + 1), maxIdx, out isGap);
            }
            else
            {
                isGap = false;
                return sectionIdx;
            }
        }

        /// <summary>
        /// Reads one record per index, each with its own file read.
        /// </summary>
        protected virtual Point<decimal, T>[] Read(int sectionIdx, long minPointIdx, long maxPointIdx)
        {
            var totalPointLength = maxPointIdx - minPointIdx + 1;

            if (totalPointLength <= 0)
                throw new Exception("Во время чтения возникла ошибка.");

            var points = new Point<decimal, T>[totalPointLength];
            for (int i = 0; i < points.Length; i++)
                points[i] = ReadPoint(i + minPointIdx, sectionIdx);

            return points;
        }

        protected virtual long XToIndex(decimal x, int sectionIdx, Rounding rounding) => XToIndex(x, sectionIdx, Sections[sectionIdx].MinIndex, Sections[sectionIdx].MaxIndex, rounding);
        /// <summary>
        /// Binary search inside one section, reading X from the file at each probe. Example with X
        /// 10, 20, 30 at indices 0-2 and x = 25: the probe at 1 sees 20, so the range narrows to 2,
        /// which holds 30. Ceiling then gives 2 and Floor gives 1, while an exact match returns its
        /// own index.
        /// </summary>
        private long XToIndex(decimal x, int sectionIdx, long minIdx, long maxIdx, Rounding rounding)
        {
            var idx = (minIdx + maxIdx) / 2;
            var currentX = IndexToX(idx, sectionIdx);

            if (x < currentX)
            {
                if (minIdx == maxIdx)
                {
                    switch (rounding)
                    {
                        case Rounding.Ceiling:
                            return idx;
                        case Rounding.Floor:
                            return idx - 1;
                        default:
                            throw new NotSupportedException();
                    }
                }

                return XToIndex(x, sectionIdx, minIdx, Math.Max(minIdx, idx - 1), rounding);
            }
            else if (x > currentX)
            {
                if (minIdx == maxIdx)
                {
                    switch (rounding)
                    {
                        case Rounding.Ceiling:
                            return idx + 1;
                        case Rounding.Floor:
                            return idx;
                        default:
                            throw new NotSupportedException();
                    }
                }

                return XToIndex(x, sectionIdx, Math.Min(maxIdx, idx + 1), maxIdx, rounding);
            }
            else
                return idx;
        }

        private decimal IndexToX(long index, int sectionIdx)
        {
            var buffer = new byte[XSize];

            // The section converts the logical index to a record number, and throws for an index
            // outside the section.
            var position = Sections[sectionIdx].GetFilePointIndex(index) * PointSize;
            var length = BinFile.Read(position, buffer, 0, buffer.Length);
            if (length != buffer.Length)
                throw new Exception("Во время чтения возникла ошибка.");

            // X is rebuilt as XMin plus the stored double offset.
            return (decimal)(double)LANTAVEXHelper.FromByteArray(buffer, 0, XSize, typeof(double)) + XMin;
        }
        private Point<decimal, T> ReadPoint(long index, int sectionIdx)
        {
            var buffer = new byte[PointSize];

            var position = Sections[sectionIdx].GetFilePointIndex(index) * PointSize;
            var length = BinFile.Read(position, buffer, 0, buffer.Length);

            if (length != buffer.Length)
                throw new Exception("Во время чтения возникла ошибка.");

            return new Point<decimal, T>((decimal)(double)LANTAVEXHelper.FromByteArray(buffer, 0, XSize, typeof(double)) + XMin, (T)LANTAVEXHelper.FromByteArray(buffer, XSize, YSize, typeof(T)));
        }

        #endregion

        #endregion
    }

    public class PointCollectionSection : LANTAVEX.Serialization.ISerializable, IPointStreamSection
    {
        #region Variables

        private readonly long _pointIndexOffset;

        #endregion

        #region Properties

        public long PointsCount { get; set; }
        public long MinIndex { get; private set; }
        /// <summary>
        /// For an empty section, MaxIndex is one below MinIndex.
        /// </summary>
        public long MaxIndex => MinIndex + PointsCount - 1;

        public decimal XMin { get; internal set; }
        public decimal XMax { get; internal set; }
        #endregion

        #region Constructors

        public PointCollectionSection(long minIndex, decimal xMin, long fileMinIndex) : this(0, minIndex, fileMinIndex)
        {
            XMin = xMin;
            XMax = xMin;
        }

        public PointCollectionSection(long pointsCount, long minIndex, long fileMinIndex)
        {
            if (fileMinIndex > minIndex)
                throw new ArgumentException();

            // Equals the number of gap slots before this section, which is its position in the
            // list when built by AddSection or DeserializeSections.
            _pointIndexOffset = minIndex - fileMinIndex;

            PointsCount = pointsCount;
            MinIndex = minIndex;
        }

        #endregion

        /// <summary>
        /// Throws for indices outside this section, including the neighbouring gap slots.
        /// </summary>
        public long GetFilePointIndex(long pointIndex)
        {
            if (pointIndex < MinIndex || pointIndex > MaxIndex)
                throw new ArgumentException(nameof(pointIndex));

            return pointIndex - _pointIndexOffset;
        }
    }
}
