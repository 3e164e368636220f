/*
 * Checks LANTAVEXHelperV2 through TestHelper. It covers the frame layout, round trips with and
 * without a time stamp, and the mapping between qualifier bytes, enum values and packet types. It
 * also covers the error each malformed frame gives. For every bad frame TryDecodePacket returns
 * false with a null packet, and its exception is null for an incomplete frame but set for a broken
 * one.
 */
using System;
using System.Collections.Generic;
using LANTAVEX.Packets;
using LANTAVEX.Packets.Helper;
using LANTAVEX.Packets.Helper.Exceptions;
using LANTAVEX.Serialization.Exceptions;
using Xunit;

namespace LANTAVEX.Tests
{
    public class PacketTests
    {
        private readonly TestHelper _helper = new TestHelper();

        [Fact]
        public void PacketFrames()
        {
            byte[] frame = _helper.Encode(new MeasurementPacket { Value = 0x01020304, TimeStamp = 42 });

            // time stamp (8) + unit + command + value (4) + length (2) + crc (2) + marker (4)
            Assert.Equal(22, frame.Length);
            // Bytes 8 to 15 hold unit 01, command 10 and the value little-endian, then the length
            // field 14. That length counts the 8 time stamp bytes and the 6 payload bytes before
            // it.
            Assert.Equal("01 10 04 03 02 01 0E 00 ", LANTAVEXHelperV2.ByteArrayToString(frame, " ", 8, 8));
            // The last four bytes are the end marker, printed in reverse order with no separator.
            Assert.Equal("12345678", LANTAVEXHelperV2.ByteArrayToString(frame, null, 18, 4, true));
            Assert.True(_helper.TryDecodePacket(frame, 0, frame.Length, true, out LANTAVEXPacket packet, out Exception exception));
            Assert.Null(exception);
            var measurement = Assert.IsType<MeasurementPacket>(packet);
            Assert.Equal(0x01020304, measurement.Value);
            Assert.Equal(42, measurement.TimeStamp);

            byte[] plain = _helper.Encode(new MessagePacket { Text = "hi" }, false);
            Assert.True(_helper.TryDecodePacket(plain, 0, plain.Length, false, out packet, out exception));
            Assert.Equal("hi", Assert.IsType<MessagePacket>(packet).Text);

            // The raw unit and command bytes, as read from a frame, resolve to the same type as
            // the enum values.
            Assert.Equal(typeof(MessagePacket), _helper.GetPacketType(1, 0x20));
            Assert.True(_helper.TryGetPacketType(new List<object> { TestUnits.Sensor, TestCommands.Measurement }, out Type type));
            Assert.Equal(typeof(MeasurementPacket), type);
            Assert.Equal(1, _helper.GetPacketUnit(typeof(MessagePacket)));
            Assert.Equal(0x20, _helper.GetPacketCommand(typeof(MessagePacket)));
            Assert.True(_helper.TryGetQualifiers(typeof(MessagePacket), out var qualifiers));
            Assert.Equal(new object[] { TestUnits.Sensor, TestCommands.Message }, qualifiers[0]);
        }

        private Exception Reject(byte[] frame)
        {
            Assert.False(_helper.TryDecodePacket(frame, 0, frame.Length, false, out LANTAVEXPacket packet, out Exception exception));
            Assert.Null(packet);
            return exception;
        }

        // Sets the command byte of a frame without time stamp and puts the CRC right again.
        private byte[] WithCommand(byte[] frame, byte command)
        {
            frame[1] = command;
            // Without a time stamp the frame is the payload followed by the 2-byte length, the CRC
            // and the marker. The CRC covers the payload and goes right after the length field.
            int payloadLength = frame.Length - _helper.HeaderFieldSize;
            BitConverter.GetBytes(_helper.CRC.Calculate(frame, 0, payloadLength)).CopyTo(frame, payloadLength + 2);
            return frame;
        }

        [Fact]
        public void TryDecodePacketRejectsBadFrames()
        {
            byte[] frame = _helper.Encode(new MeasurementPacket { Value = 5 }, false);

            // No marker at the end: not a packet yet, and no error.
            Assert.Null(Reject(frame[..^1]));
            // The length field claims more bytes than the frame has.
            Assert.IsType<InvalidLengthException>(Reject(frame[2..]));

            byte[] corrupted = (byte[])frame.Clone();
            // Byte 3 lies in Value, so the CRC check fails.
            corrupted[3] ^= 1;
            Assert.IsType<InvalidCRCException>(Reject(corrupted));
            // With the trailing false the same corrupted frame is accepted.
            Assert.True(_helper.TryDecodePacket(corrupted, 0, corrupted.Length, false, out _, out _, false));

            // 0x30 is not a command in TestCommands, so no packet type matches.
            Assert.IsType<UnknownPacketException>(Reject(WithCommand((byte[])frame.Clone(), 0x30)));
            Assert.Throws<UnknownPacketException>(() => _helper.GetPacketType(1, 0x30));

            // Two payload bytes where a measurement needs six, reported with the 16 header bytes counted in.
            var error = Reject(WithCommand(_helper.Encode(new MessagePacket { Text = "" }, false), 0x10));
            // Both bounds of the expected range are 22 because a measurement has a fixed size.
            Assert.IsType<InvalidLengthException>(error);
            Assert.Contains("(18)", error.Message);
            Assert.Contains("[22; 22]", error.Message);
        }
    }
}
