/*
 * A serializable type that converts itself to bytes and builds an ISerializable from a byte range.
 */
using System;

namespace LANTAVEX.Serialization
{
    public interface ISelfSerializable : ISerializable
    {
        Byte[] Serialize();

        ISerializable Deserialize(Byte[] buffer, int offset, int length);
    }
}
