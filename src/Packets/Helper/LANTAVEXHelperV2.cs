/*
 * Frames encoded packets as timestamp (optional), payload, 2-byte length, 2-byte CRC16 and a
 * 4-byte marker, with all metadata placed after the data. Decoding therefore works from the end of
 * the given range: it checks the marker in the last four bytes, then finds the length and CRC at
 * fixed distances back from the end. The optional 8-byte timestamp counts toward both the stored
 * length and the CRC. The packet body itself is encoded and decoded by the base ToBinary and
 * FromBinary.
 */
using System;
using System.Linq;
using System.Text;
using LANTAVEX.CRC;
using LANTAVEX.Packets.Helper.Exceptions;
using LANTAVEX.Serialization.Exceptions;

namespace LANTAVEX.Packets.Helper
{
    /// <summary>
    /// Вспомогательный класс для кадрирования пакетов. Кадр имеет вид "данные + длина + crc". 
    /// </summary>
    public abstract class LANTAVEXHelperV2 : LANTAVEXHelper
    {
        /// <summary>
        /// Written as the last four bytes of every frame and compared by CheckMarker.
        /// </summary>
        public readonly byte[] MarkerBytes = new byte[] { 0x78, 0x56, 0x34, 0x12 };
        public readonly CRC16 CRC;

        /// <summary>
        /// 4 + 2 + 2 = 8 bytes of trailer after the data.
        /// </summary>
        public int HeaderFieldSize { get { return MarkerBytes.Length + LengthFieldSize + CRCFieldSize; } }
        public int LengthFieldSize { get { return 2; } }
        public int CRCFieldSize { get { return 2; } }
        /// <summary>
        /// Offsets are relative to the start of the trailer: the length sits at 0 and the CRC at 2,
        /// with the marker after both.
        /// </summary>
        public int LengthFieldOffset { get { return 0; } }
        public int CRCFieldOffset { get { return 2; } }

        protected LANTAVEXHelperV2(Type unitsEnumType, Polynom polynom)
            : base(unitsEnumType)
        {
            CRC = new CRC16(polynom);
        }

        /// <summary>
        /// The range must end exactly at a frame's marker. A missing marker returns false with
        /// exception left null, while every other failure returns false with exception set.
        /// </summary>
        public override bool TryDecodePacket(byte[] buffer, int offset, int length, 
                                    bool decodeTimeStamp, out LANTAVEXPacket packet, out Exception exception, bool checkCRC = true)
        {
            packet = null;
            exception = null;

            int headerEndOfs = offset + length;

            if (CheckMarker(buffer, offset, length))
            {
                try
                {
                    // BitConverter reads both fields in the machine's byte order, the same order
                    // EncodePacket writes them in.
                    ushort packetLength = BitConverter.ToUInt16(buffer, headerEndOfs - HeaderFieldSize);
                    ushort crc = BitConverter.ToUInt16(buffer, headerEndOfs - HeaderFieldSize + CRCFieldOffset);

                    // Extra bytes before the data are allowed. For example, with length 30 and
                    // packetLength 20, the data starts 2 bytes after offset.
                    if (packetLength + HeaderFieldSize > length)
                    {
                        exception = new InvalidLengthException(string.Format("Длина, указанная в заголовке пакета ({0}), не совпадает с фактической длиной ({1})",
                                       packetLength, length - HeaderFieldSize));
                        return false;
                    }

                    // Moves offset to the first data byte, which is the timestamp when one is
                    // present, because the CRC covers it.
                    offset += (length - HeaderFieldSize - packetLength);
                    length = packetLength;

                    ushort calcCrc = CRC.Calculate(buffer, offset, length);

                    // With checkCRC false, the sum is still computed but mismatches are ignored.
                    if (checkCRC && crc != calcCrc)
                    {
                        exception = new InvalidCRCException("Контрольная сумма, указанная в заголовке пакета ("
                            + ByteArrayToString(crc, " ") + "), не совпадает с фактической контрольной суммой ("
                            + ByteArrayToString(calcCrc, " ") + ")");
                        return false;
                    }

                    if(decodeTimeStamp)
                    {
                        // The timestamp is skipped so that FromBinary sees only the payload, and
                        // it is then read from the 8 bytes just before the new offset.
                        offset += 8;
                        length -= 8;
                    }
                    packet = base.FromBinary(buffer, offset, length);
                    if (decodeTimeStamp) packet.TimeStamp = BitConverter.ToInt64(buffer, offset - 8);

                    return true;
                }
                catch (Exception ex)
                {
                    // Parse errors, including any thrown by FromBinary, come back through the out
                    // parameter instead of being thrown.
                    exception = ex;
                    return false;
                }
            }

            return false;
        }

        public override byte[] EncodePacket(LANTAVEXPacket packet, bool encodeTimeStamp)
        {
            var payload = ToBinary(packet);
            ushort packetLength = (ushort)payload.Length;
            int offset = 0;

            // The stored length, the CRC span and the buffer size all include the 8 timestamp
            // bytes.
            if (encodeTimeStamp) packetLength += 8;

            var buffer = new byte[packetLength + HeaderFieldSize];

            if (encodeTimeStamp)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(packet.TimeStamp), 0, buffer, 0, 8);
                offset += 8;
            }

            // пакет
            Buffer.BlockCopy(payload, 0, buffer, offset, payload.Length);
            offset += payload.Length;

            // длина
            Buffer.BlockCopy(BitConverter.GetBytes(packetLength), 0, buffer, offset, LengthFieldSize);
            offset += LengthFieldSize;

            // crc
            Buffer.BlockCopy(BitConverter.GetBytes(CRC.Calculate(buffer, 0, packetLength)), 0, buffer, offset, CRCFieldSize);
            offset += CRCFieldSize;

            // заголовок с маркером
            Buffer.BlockCopy(MarkerBytes, 0, buffer, offset, MarkerBytes.Length);

            return buffer;
        }

        /// <summary>
        /// Compares the last MarkerBytes.Length bytes of the range. Ranges shorter than the marker
        /// fail without any indexing.
        /// </summary>
        internal bool CheckMarker(byte[] buffer, int offset, int length)
        {
            if (length < MarkerBytes.Length)
                return false;
            for (int i = 0; i < MarkerBytes.Length; i++)
                if (MarkerBytes[i] != buffer[i + offset + length - MarkerBytes.Length])
                    return false;
            return true;
        }

        /// <summary>
        /// Converts o with ToByteArray before formatting. The decoder uses this to print both CRC
        /// values.
        /// </summary>
        public static string ByteArrayToString(object o, string delimeter = null, bool reverse = false)
        {
            return ByteArrayToString(ToByteArray(o), delimeter, -1, -1, reverse);
        }
        /// <summary>
        /// An offset or length of -1 means from the start or to the end. The delimiter follows
        /// every byte, including the last, so {0x1A, 0x2B} with " " gives "1A 2B ", and with
        /// reverse it gives "2B 1A ".
        /// </summary>
        public static string ByteArrayToString(byte[] ba, string delimeter = null, int offset = -1, int length = -1, bool reverse = false)
        {
            if (offset == -1) offset = 0;
            if (length == -1) length = ba.Length - offset;

            var hex = new StringBuilder(ba.Length * 2);
            if (!reverse)
            {
                for (int i = offset; i < offset + length; i++)
                {
                    hex.AppendFormat("{0:X2}", ba[i]);
                    if (!string.IsNullOrEmpty(delimeter)) hex.Append(delimeter);
                }
            }
            else
            {
                for (int i = offset + length - 1; i >= offset; i--)
                {
                    hex.AppendFormat("{0:X2}", ba[i]);
                    if (!string.IsNullOrEmpty(delimeter)) hex.Append(delimeter);
                }
            }
            return hex.ToString();
        }
    }
}
