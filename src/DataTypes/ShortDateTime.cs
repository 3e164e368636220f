/*
 * Stores a timestamp as a 32-bit count of seconds after midnight on 1 January 2000 and converts it
 * to a DateTime when read.
 */
using System;
using LANTAVEX.Serialization;

namespace LANTAVEX.DataTypes
{
    public class ShortDateTime : ISerializable
    {
        [SerializableField(0, 0, true)]
        public UInt32 SecondsCount
        {
            get;
            internal set;
        }

        private DateTime? _dateTime;
        public DateTime DateTime
        {
            get
            {
                // Computed on first read and cached, so 86400 gives 2000-01-02 00:00. Later reads
                // return the cached value even if SecondsCount has since changed.
                return (_dateTime ?? (_dateTime = new DateTime(2000, 1, 1).AddSeconds(SecondsCount))).Value;
            }
        }

        public ShortDateTime() { }
        public ShortDateTime(UInt32 secondsCount)
        {
            SecondsCount = secondsCount;
        }
    }
}
