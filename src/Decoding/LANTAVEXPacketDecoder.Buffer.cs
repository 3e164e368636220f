/*
 * Feeds a buffer range to the decoder one byte at a time: in order normally, or from the last byte
 * back to the first in reverse mode, so callers pass the range as stored either way.
 */
using System;
using LANTAVEX.Packets;

namespace LANTAVEX.Decoding
{
    public abstract partial class LANTAVEXPacketDecoder<T, THelper> where T : LANTAVEXPacket where THelper : LANTAVEXHelper
    {
        public void Decode(byte[] buffer, int offset, int length)
        {
            if (!ReverseMode)
            {
                for (var i = offset; i < offset + length; i++)
                    InternalDecode(buffer[i]);
            }
            else
            {
                for (var i = offset + length - 1; i >= offset; i--)
                    InternalDecodeReverce(buffer[i]);
            }
        }
    }
}
