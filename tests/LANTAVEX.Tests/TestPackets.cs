/*
 * Declares the packet classes and helper the tests share. TestPacket puts Unit and Command first
 * in every frame, and each subclass adds its payload after them and names its pair of enum values
 * in PacketQualifiers. TestHelper reads those two bytes back to pick the class when decoding.
 */
using System.Collections.Generic;
using LANTAVEX.CRC;
using LANTAVEX.Packets;
using LANTAVEX.Packets.Attributes;
using LANTAVEX.Packets.Helper;
using LANTAVEX.Serialization;

namespace LANTAVEX.Tests
{
    // The caller's part of the packet jobs: a units enum, packet classes and a concrete helper.
    public enum TestUnits : byte { Sensor = 1 }

    public enum TestCommands : byte { Measurement = 0x10, Message = 0x20 }

    public abstract class TestPacket : LANTAVEXPacket
    {
        [SerializableField(0)] public override byte Unit { get; set; }
        [SerializableField(1)] public override byte Command { get; set; }
    }

    [PacketQualifiers(TestUnits.Sensor, TestCommands.Measurement)]
    public class MeasurementPacket : TestPacket
    {
        /// <summary>
        /// Order 0 here comes after the base class's Unit and Command, since base fields are laid
        /// out first.
        /// </summary>
        [SerializableField(0)] public int Value { get; set; }
    }

    [PacketQualifiers(TestUnits.Sensor, TestCommands.Message)]
    public class MessagePacket : TestPacket
    {
        [SerializableField(0, Encodings.UTF8)] public string Text { get; set; }
    }

    public class TestHelper : LANTAVEXHelperV2
    {
        public TestHelper() : base(typeof(TestUnits), Polynom.CCITT) { }

        protected override List<object> GetQualifiers(byte[] buffer, int offset, int length)
            => new List<object> { buffer[offset], buffer[offset + 1] };

        public override void SetQualifiers(LANTAVEXPacket packet)
        {
            packet.Unit = GetPacketUnit(packet.GetType());
            packet.Command = GetPacketCommand(packet.GetType());
        }

        public byte[] Encode(TestPacket packet, bool encodeTimeStamp = true)
        {
            // Setting the qualifiers here spares tests from setting Unit and Command themselves;
            // frames carry a time stamp unless false is passed.
            SetQualifiers(packet);
            return EncodePacket(packet, encodeTimeStamp);
        }
    }
}
