/*
 * Base for read-only point streams computed from one or more input streams. Subclasses supply
 * length, gap count, index lookup, sections and the typed ReadExact. This class builds the untyped
 * read, the x-range read and the double-valued read on top of that ReadExact. Its x bounds span
 * all inputs, and writing always throws.
 */
using System;
using System.Linq;

namespace LANTAVEX.IO.Streams.Processing
{
    /// <summary>
    /// Base class for all streams that provide stream processing capabilities (decimation, etc)
    /// </summary>
    public abstract class ProcessingStream<TU, T> : IPointStream<T>, IPointStream
    {
        /// <summary>
        /// Input streams. Can be recursively pre-processed.
        /// </summary>
        protected readonly IPointStream<TU>[] UnderlyingStreams;

        public abstract long Length { get; }
        public abstract long GapsCount { get; }

        public abstract Int64 XToIndex(decimal x, Rounding rounding);
        public abstract Point<Decimal, T>[] ReadExact(Int32 length);
        public Int64 IndexPosition { get; set; }

        /// <summary>
        /// Min and Max cover every input. The constructor guarantees at least one input, so these
        /// never run on an empty sequence.
        /// </summary>
        public decimal XMin { get { return UnderlyingStreams.Min(s => s.XMin); } }
        public decimal XMax { get { return UnderlyingStreams.Max(s => s.XMax); } }
        public double XRange { get { return (double)(XMax - XMin); } }

        public Boolean CanSeek { get { return true; } }
        /// <summary>
        /// True only when T is one of the numeric primitive TypeCodes listed. Any other T, such as
        /// bool, char, string or DateTime, is false, and ReadValues refuses it.
        /// </summary>
        public Boolean IsValueStream
        {
            get
            {
                TypeCode typeCode = Type.GetTypeCode(typeof(T));
                switch (typeCode)
                {
                    case TypeCode.SByte:
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        return true;
                }
                return false;
            }
        }

        protected ProcessingStream(params IPointStream<TU>[] underlyingStreams)
        {
            // At least one input is required because XMin, XMax and subclasses such as
            // DecimationStream index or aggregate UnderlyingStreams.
            if (underlyingStreams.Length == 0)
                throw new ArgumentException("underlyingStreams");
            UnderlyingStreams = underlyingStreams;
        }

        public void Write(decimal x, Object y)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Explicit IPointStream implementation that boxes each Y. Empty points map to a default
        /// point instead of copying their fields.
        /// </summary>
        Point<decimal, object>[] IPointStream.ReadExact(Int32 length)
        {
            return Array.ConvertAll(ReadExact(length),
                    new Converter<Point<Decimal, T>, Point<Decimal, object>>(
                        p => !p.IsEmpty ? new Point<decimal, object>(p.X, p.Y) : new Point<decimal, object>()));
        }

        public Point<Decimal, Object>[] Read(decimal xMin, Rounding xMinRounding, decimal xMax, Rounding xMaxRounding)
        {
            if (xMax < xMin)
                throw new ArgumentException();

            // A request lying entirely outside [XMin, XMax] returns an empty array before any
            // index lookup or repositioning.
            if (xMax < XMin || xMin > XMax)
                return new Point<decimal, object>[0];

            Int64 startIndex = XToIndex(xMin, xMinRounding);
            Int64 finishIndex = XToIndex(xMax, xMaxRounding);
            // Both ends are inclusive. For example, startIndex 10 and finishIndex 14 give 5
            // points.
            Int32 length = (Int32)(finishIndex - startIndex + 1);
            // The position is set before reading, and the subclass's ReadExact decides where it
            // ends up afterwards.
            IndexPosition = startIndex;
            return ((IPointStream)this).ReadExact(length);
        }

        public Point<decimal, double>[] ReadValues(int length)
        {
            if (!IsValueStream)
                throw new InvalidOperationException();

            return Array.ConvertAll(ReadExact(length),
                new Converter<Point<Decimal, T>, Point<Decimal, double>>(
                    p => !p.IsEmpty ? new Point<decimal, double>(p.X, Convert.ToDouble(p.Y)) : new Point<decimal, double>()));
        }


        public abstract IPointStreamSection[] GetSections();
    }
}
