/*
 * Thins a single point stream for display by reading a block of indices from the source but
 * returning only every n-th point. Length, gaps, sections and index lookup pass straight through,
 * so this stream shares the source's index space and only ReadExact differs. Each read first moves
 * the source to this stream's own IndexPosition, then advances that position by the full requested
 * length, however few points come back.
 */
using System;
using System.Linq;

namespace LANTAVEX.IO.Streams.Processing
{
    public class DecimationStream<T> : ProcessingStream<T, T>
    {
        public override long Length { get { return UnderlyingStreams[0].Length; } }
        public override long GapsCount { get { return UnderlyingStreams[0].GapsCount; } }

        public int MaxPointsCount
        {
            get { return _maxPointsCount; }
            set {
                // Zero or a negative value is rejected because MaxPointsCount is the divisor when
                // the step is computed.
                if (value <= 0)
                    throw new ArgumentException();
                _maxPointsCount = value;
            }
        }
        private int _maxPointsCount = 1000;
        public DecimationModes Mode { get; set; } = DecimationModes.Default;

        /// <param name="underlyingStream">Underlying stream to decimate</param>
        public DecimationStream(IPointStream<T> underlyingStream)
            : base(underlyingStream)
        {
        }

        public override long XToIndex(Decimal x, Rounding rounding)
        {
            return UnderlyingStreams[0].XToIndex(x, rounding);
        }

        public override IPointStreamSection[] GetSections()
        {
            return UnderlyingStreams[0].GetSections();
        }

        public override Point<decimal, T>[] ReadExact(Int32 length)
        {
            if (length < 0)
                throw new ArgumentException("length");
            if (length == 0)
                return new Point<Decimal, T>[0];

            IPointStream<T> stream = UnderlyingStreams[0];
            if (Mode == DecimationModes.Default)
            {
                // Example: length 2500 with MaxPointsCount 1000 gives ceil(2.5) = 3, so 2500 / 3 =
                // 833 points are returned, taken at source indices 0, 3, 6 and so on.
                int logicalStep = (Int32)Math.Ceiling((double)length / MaxPointsCount);
                stream.IndexPosition = IndexPosition;
                // The stream advances past the whole block, not past the sampled points, so the
                // next call continues right after it.
                IndexPosition += length;

                // A step of 1 means length is no greater than MaxPointsCount, so the block is
                // returned unthinned.
                if (logicalStep == 1)
                    return stream.ReadExact(length);

                var result = new Point<Decimal, T>[length / logicalStep];
                for (var i = 0; i < result.Length; i++)
                {
                    // FirstOrDefault yields a default point if the source returns nothing. The
                    // skip that follows lands the source on the next sampled index.
                    result[i] = stream.ReadExact(1).FirstOrDefault();
                    stream.IndexPosition += (logicalStep - 1);
                }
                return result;
            }
            if (Mode == DecimationModes.Bound)
            {
                // The extra division by 2 halves the step. For example, 2500 / 1000 / 2 = 1.25
                // rounds up to 2, which gives 1250 points, up to about twice MaxPointsCount,
                // sampled by the same loop as Default.
                var logicalStep = (Int32)Math.Ceiling((double)length / MaxPointsCount / 2);
                stream.IndexPosition = IndexPosition;
                IndexPosition += length;

                if (logicalStep == 1)
                    return stream.ReadExact(length);
                var result = new Point<Decimal, T>[length / logicalStep];
                for (var i = 0; i < result.Length; i++)
                {
                    result[i] = stream.ReadExact(1).FirstOrDefault();
                    stream.IndexPosition += (logicalStep - 1);
                }
                return result;
            }
            // Any mode other than Default or Bound reaches this line.
            throw new NotSupportedException();
        }
    }
}
