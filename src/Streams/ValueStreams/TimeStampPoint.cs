/*
 * Pairs a whole-number time stamp with a sampled value, as produced by ValueCollection.
 */
namespace LANTAVEX.Streams.ValueStreams
{
    public struct TimeStampPoint
    {
        public long X;
        public double Y;

        public TimeStampPoint(long x, double y)
        {
            this.X = x;
            this.Y = y;
        }
    }
}
