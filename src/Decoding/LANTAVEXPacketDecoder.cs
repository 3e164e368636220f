/*
 * Base class for decoders that take a packet stream one byte at a time. Decode routes each byte to
 * one of two abstract routines, chosen by the ReverseMode flag fixed in the constructor.
 * Subclasses hold the parsing state and clear it in Reset. They report results through the
 * protected raisers: PacketDecoded for a finished packet, or InvalidPacketDecoded with the
 * offending bytes and the exception.
 */
using System;
using LANTAVEX.Packets;
using LANTAVEX.Packets.Helper;

namespace LANTAVEX.Decoding
{
    public abstract partial class LANTAVEXPacketDecoder<T, THelper>
        where T : LANTAVEXPacket
        where THelper : LANTAVEXHelper
    {
        #region Constructors and properties

        public THelper Helper
        {
            get;
        }

        public bool ReverseMode
        {
            get;
        }

        public bool DecodeTimeStamp
        {
            get;
        }

        protected LANTAVEXPacketDecoder(THelper helper, bool reverseMode, bool decodeTimeStamp)
        {
            Helper = helper;
            ReverseMode = reverseMode;
            DecodeTimeStamp = decodeTimeStamp;
        }

        #endregion


        #region Decoding

        /// <summary>
        /// ReverseMode cannot change after construction, so a given decoder sends every byte to the
        /// same routine.
        /// </summary>
        public void Decode(byte b)
        {
            if (!ReverseMode)
                InternalDecode(b);
            else
                InternalDecodeReverce(b);
        }

        protected abstract void InternalDecode(byte b);

        protected abstract void InternalDecodeReverce(byte b);

        #endregion


        public abstract void Reset();



        #region Event: PacketDecoded, InvalidPacketDecoded

        /// <summary>
        /// Возникает при декодировании пакета.
        /// </summary>
        public event EventHandler<T> PacketDecoded;

        protected void OnPacketDecoded(T packet)
        {
            PacketDecoded?.Invoke(this, packet);
        }

        /// <summary>
        /// Возникает при обнаружении неверного пакета.
        /// </summary>
        public event EventHandler<PacketDecoderErrorEventArgs> InvalidPacketDecoded;

        protected void OnInvalidPacketDecoded(byte[] buffer, Exception exception)
        {
            // With no subscribers nothing is raised, and the error args are not even built.
            InvalidPacketDecoded?.Invoke(this, new PacketDecoderErrorEventArgs(buffer, exception));
        }

        #endregion

    }
}
