/*
 * Checks Serializer's binary layout: fields in SerializableField order with base class fields
 * first, little-endian numbers, fixed-count arrays and nested self-serializing types. A
 * variable-length string or byte array is allowed as the last field. It also covers reading
 * records from a stream in both directions and the length checks for fixed-size and variable-size
 * types.
 */
using System;
using System.IO;
using System.Text;
using LANTAVEX.DataTypes;
using LANTAVEX.Packets.Attributes;
using LANTAVEX.Serialization;
using LANTAVEX.Serialization.Exceptions;
using Xunit;

namespace LANTAVEX.Tests
{
    public class SerializerTests
    {
        public class Header : ISerializable
        {
            [SerializableField(0)] public ushort Id;
            [SerializableField(1)] public ShortDateTime Time;
        }

        public class Record : Header
        {
            /// <summary>
            /// Orders restart in each class: Pair (0), Type (1) and Name (2) follow Header's Id and
            /// Time.
            /// </summary>
            [SerializableField(1)] public IntegerType Type;
            [SerializableField(0, 2)] public short[] Pair;
            [SerializableField(2, Encodings.Unicode)] public string Name;
        }

        public class Tail : ISerializable
        {
            [SerializableField(0)] public byte Kind;
            /// <summary>
            /// As the tests below show, Data takes every byte left after Kind, possibly none.
            /// </summary>
            [SerializableField(1, 0, false)] public byte[] Data;
        }

        public class Wrapper : ISerializable
        {
            [SerializableField(0)] public Self Inner;
        }

        // Lays out one byte, and stores it inverted.
        public class Self : ISelfSerializable
        {
            [SerializableField(0)] public byte Value;
            public byte[] Serialize() => new[] { (byte)~Value };
            public ISerializable Deserialize(byte[] buffer, int offset, int length) => new Self { Value = (byte)~buffer[offset] };
        }

        [Fact]
        public void BinaryRecords()
        {
            var record = new Record { Id = 0x0102, Time = new ShortDateTime(86400), Pair = new short[] { 3, -4 }, Type = new IntegerType(), Name = "Ab" };
            // Id is 02 01, and the time 86400 = 0x00015180 is 80 51 01 00. Pair is 03 00 FC FF,
            // the empty Type is one 0 byte, and Name is UTF-16 little-endian 'A' 0 'b' 0.
            byte[] bytes = Serializer.Serialize(record);

            // Base fields first (id, time), then Pair, Type and the variable-length Name.
            Assert.Equal(new byte[] { 2, 1, 0x80, 0x51, 1, 0, 3, 0, 0xFC, 0xFF, 0, (byte)'A', 0, (byte)'b', 0 }, bytes);
            var copy = Serializer.Deserialize<Record>(bytes, 0, bytes.Length);
            Assert.Equal(0x0102, copy.Id);
            // 86400 seconds is one day after ShortDateTime's zero point.
            Assert.Equal(new DateTime(2000, 1, 2), copy.Time.DateTime);
            Assert.Equal(new short[] { 3, -4 }, copy.Pair);
            Assert.Null(copy.Type.Value);
            Assert.Equal("Ab", copy.Name);

            // Index 10 is the Type byte; a non-zero value there gives a type back.
            bytes[10] = 0x90;
            Assert.Equal(typeof(short), Serializer.Deserialize<Record>(bytes, 0, bytes.Length).Type.Value);

            var stream = new MemoryStream();
            Serializer.Serialize(new Header { Id = 7, Time = new ShortDateTime(1) }, stream);
            Serializer.Serialize(new Header { Id = 8, Time = new ShortDateTime(2) }, stream);
            // Reading with true goes backwards from the current position: the last Header (8)
            // comes first, then 7, leaving the stream at its start.
            Assert.Equal(8, Serializer.Deserialize<Header>(stream, true).Id);
            Assert.Equal(7, Serializer.Deserialize<Header>(stream, true).Id);
            // Forward reads then return the records in the order written: 7, then the one with
            // time 2.
            Assert.Equal(7, Serializer.Deserialize<Header>(stream).Id);
            Assert.Equal(2u, Serializer.Deserialize<Header>(stream).Time.SecondsCount);
        }

        [Fact]
        public void LengthRulesAndVariableLastField()
        {
            // Header is 6 bytes (2 + 4), and both 7 and 5 bytes are refused, so a fixed-size type
            // needs the exact length.
            Assert.Throws<InvalidLengthException>(() => Serializer.Deserialize<Header>(new byte[7], 0, 7));
            Assert.Throws<InvalidLengthException>(() => Serializer.Deserialize<Header>(new byte[5], 0, 5));
            // Offset 2 plus length 3 runs past the 4-byte array.
            Assert.Throws<InvalidLengthException>(() => Serializer.Deserialize<Tail>(new byte[4], 2, 3));
            // A type whose last field has variable length is refused when read from a stream.
            Assert.Throws<ArgumentException>(() => Serializer.Deserialize<Tail>(new MemoryStream(new byte[4])));

            var tail = Serializer.Deserialize<Tail>(new byte[] { 9, 9, 1, 2, 3 }, 1, 4);
            Assert.Equal(9, tail.Kind);
            Assert.Equal(new byte[] { 1, 2, 3 }, tail.Data);
            Assert.Empty(Serializer.Deserialize<Tail>(new byte[] { 5 }, 0, 1).Data);
            // Record needs 11 bytes before Name (2 + 4 + 4 + 1), so 10 is too short.
            Assert.Throws<InvalidLengthException>(() => Serializer.Deserialize<Record>(new byte[10], 0, 10));
        }

        [Fact]
        public void NestedSelfSerializableRecord()
        {
            byte[] bytes = Serializer.Serialize(new Wrapper { Inner = new Self { Value = 4 } });
            // Self's own Serialize takes the place of field layout: 4 inverted is 0xFB, and
            // Deserialize inverts it back.
            Assert.Equal(new byte[] { 0xFB }, bytes);
            Assert.Equal(4, Serializer.Deserialize<Wrapper>(bytes, 0, 1).Inner.Value);
        }
    }
}
