using System;
using LANTAVEX.Packets;

namespace LANTAVEX.Decoding
{
    /// <summary>
    /// Feeds bytes one at a time into a packet state machine and reports whole and invalid packets
    /// through events.
    /// </summary>
    public abstract class LANTAVEXPacketDecoder<T1, T2> where T1 : LANTAVEXPacket where T2 : LANTAVEXHelper
    {
        protected T2 Helper;

        public event PacketDecodedEventHandler PacketDecoded;
        public event InvalidPacketDecodedEventHandler InvalidPacketDecoded;

        public bool ReverseMode { get; }
        public bool DecodeTimeStamp { get; }

        protected LANTAVEXPacketDecoder(T2 helper, bool reverseMode, bool decodeTimeStamp)
        {
            Helper = helper;

            ReverseMode = reverseMode;
            DecodeTimeStamp = decodeTimeStamp;
        }

        public void Decode(byte[] buffer, int offset, int length)
        {
            // In reverse mode a buffer is fed from its last byte to its first, so packets are
            // decoded from the end of the stream.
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

        public void Decode(byte b)
        {
            if (!ReverseMode)
                InternalDecode(b);
            else
                InternalDecodeReverce(b);
        }

        protected abstract void InternalDecode(byte b);
        protected abstract void InternalDecodeReverce(byte b);
        public abstract void Reset();

        protected void OnPacketDecoded(T1 packet)
        {
            // Handlers run synchronously on the decoding thread.
            PacketDecoded?.Invoke(this, packet);
        }

        protected void OnInvalidPacketDecoded(byte[] buffer, Exception exception)
        {
            InvalidPacketDecoded?.Invoke(this, buffer, exception);
        }

        public delegate void PacketDecodedEventHandler(object sender, T1 packet);
        public delegate void InvalidPacketDecodedEventHandler(object sender, byte[] buffer, Exception exception);
    }
}
