/*
 * Immutable pair of coordinates of independent types; only values built by the constructor are
 * non-empty, so default(Point) reports IsEmpty and prints with EMPTY.
 */
namespace LANTAVEX.IO.Streams
{
    /// <summary>
    /// Point<coordinates>
    /// </summary>
    public struct Point<TX, TY>
    {
        private readonly bool _isNotEmpty;

        public bool IsEmpty
        {
            get { return !_isNotEmpty; }
        }

        public TX X { get; }
        public TY Y { get; }

        public Point(TX x, TY y)
        {
            X = x;
            Y = y;
            _isNotEmpty = true;
        }

        public override string ToString()
        {
            return IsEmpty ? string.Format("({0}; {1}) EMPTY", X, Y) : string.Format("({0}; {1})", X, Y);
        }
    }
}
