/*
 * Collects incoming bytes in a fixed buffer and hands windows of them to LANTAVEXHelperV2 for
 * parsing. In forward mode each byte is appended at the right, and the whole window is tried after
 * every byte. In reverse mode bytes arrive last-first and the window grows leftward; a
 * header-sized window that passes the marker check gives the full packet length, and the window is
 * tried once that many bytes are held. Results go to the base class events, and Reset empties the
 * window for the current mode.
 */
using System;
using System.Diagnostics;
using LANTAVEX.Packets;
using LANTAVEX.Packets.Helper;


namespace LANTAVEX.Decoding
{
    public class LANTAVEXPacketDecoderV2<T> : LANTAVEXPacketDecoder<T, LANTAVEXHelperV2>
        where T : LANTAVEXPacket
    {

        #region Properties, constructors and fields
        /// <summary>
        /// The window of received bytes is [_offset, _offset + _length).
        /// </summary>
        private readonly byte[] _buffer;

        private int _offset;
        private int _length;

        protected LANTAVEXPacket _packet;
        protected Exception  _exception;

        
        // mode param
        private bool _headerDecoded;
        private int _dataFieldSize;


        public LANTAVEXPacketDecoderV2(LANTAVEXHelperV2 helper, bool reverseMode, bool decodeTimeStamp, int bufferSize) : 
            base(helper, reverseMode, decodeTimeStamp)
        {
            _buffer = new byte[bufferSize];
            Reset();

        }

        #endregion


        #region Decode methods.

        protected override void InternalDecode(byte b)
        {
            // When the buffer is full, the older half is dropped: with 8 bytes, bytes 4..7 move to
            // 0..3, _length becomes 4, and the new byte lands at index 4.
            if (_length == _buffer.Length)
            {
                Buffer.BlockCopy(_buffer, _buffer.Length / 2, _buffer, 0, _buffer.Length / 2);
                _length = _buffer.Length / 2;
            }
            
            _buffer[_offset + _length] = b;
            _length++;

            TryDecode();
        }

        protected override void InternalDecodeReverce(byte b)
        {
            if (_length == _buffer.Length)
                throw new Exception("Буффер переполнен.");

            // A rejected header byte shrinks the window from the right, so it can reach index 0
            // with room to spare; it is then moved to the buffer end. With 8 bytes, 3 bytes at
            // 0..2 move to 5..7, and the new byte goes to 4.
            if (_offset == 0)
            {
                Buffer.BlockCopy(_buffer, 0, _buffer, _buffer.Length - _length, _length);
                _offset = _buffer.Length - _length;
            }

            _offset--;

            _buffer[_offset] = b;
            _length++;

            // When the marker check fails, the rightmost byte is dropped, so the window slides one
            // byte earlier in the stream.
            if (_length == Helper.HeaderFieldSize)
            {
                if (Helper.CheckMarker(_buffer, _offset, _length))
                {
                    _dataFieldSize = BitConverter.ToUInt16(_buffer, _offset);
                    _headerDecoded = true;
                }
                else
                    _length--;

            }
            else if (_headerDecoded && _length == _dataFieldSize + Helper.HeaderFieldSize)
            {
                TryDecode();
                // Whole or rejected, the window is done: decoding starts afresh on the bytes before it.
                Reset();
            }
        }

        private void TryDecode()
        {
            // A failure with no exception keeps the window so that more bytes can complete it.
            if (Helper.TryDecodePacket(_buffer, _offset, _length, DecodeTimeStamp, out _packet, out _exception, true))
            {
                OnPacketDecoded((T)_packet);
                Reset();
            }
            else if (_exception != null)
            {
                Debug.WriteLine(_exception);

                var invalidData = new byte[_length];
                Buffer.BlockCopy(_buffer, _offset, invalidData, 0, _length);
                OnInvalidPacketDecoded(invalidData, _exception);
            }
        }
        #endregion


        public sealed override void Reset()
        {
            if (!ReverseMode)
                _offset = 0;
            else
            {
                // Starts past the end because each byte is written at the decremented offset.
                _offset = _buffer.Length;
                _headerDecoded = false;
            }
            _length = 0;
        }

    }
}
