/*
 * Base for sources that hold sections and read them out as collections. The stream's bounds come
 * from the first and last section, truncated to long, and are 0 when there are no sections.
 */
using System.Collections.Generic;

namespace LANTAVEX.Streams.ValueStreams
{
    public abstract class ValueStream
    {
        public List<ValueSection> Sections { get; } = new List<ValueSection>();

        public long BeginTimeStamp => Sections.Count > 0 ? (long) Sections[0].BeginTimeStamp : 0;

        public long EndTimeStamp => Sections.Count > 0 ? (long) Sections[Sections.Count - 1].EndTimeStamp : 0;

        public long Duration => EndTimeStamp - BeginTimeStamp;

        protected ValueStream()
        {
        }

        public abstract ValueCollection Read(long beginTimeStamp, long endTimeStamp, int decimationLevel = 1);
    }
}
