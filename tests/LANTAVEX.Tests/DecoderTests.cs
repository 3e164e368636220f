/*
 * Runs LANTAVEXPacketDecoderV2 over good frames with one corrupted copy among them and records
 * each event as a string. The stream is fed forward byte by byte, and in reverse mode as a whole
 * buffer. The expected sequences show that a CRC failure is reported and decoding goes on with the
 * next frame, and that reverse mode yields frames from the end of the stream first.
 */
using System.Collections.Generic;
using System.Linq;
using LANTAVEX.Decoding;
using LANTAVEX.Packets.Helper.Exceptions;
using Xunit;

namespace LANTAVEX.Tests
{
    public class DecoderTests
    {
        private readonly TestHelper _helper = new TestHelper();

        // Frame A, frame B, a copy of A with one payload byte changed, frame A again.
        private (byte[] Stream, byte[] Corrupted) BuildStream()
        {
            byte[] a = _helper.Encode(new MeasurementPacket { Value = 1 });
            byte[] b = _helper.Encode(new MessagePacket { Text = "B" });
            byte[] corrupted = (byte[])a.Clone();
            // Byte 10 is the first byte of Value, after the 8-byte time stamp, unit and command,
            // so only the CRC no longer matches.
            corrupted[10] ^= 0xFF;
            return (a.Concat(b).Concat(corrupted).Concat(a).ToArray(), corrupted);
        }

        private List<string> Run(bool reverseMode, byte[] stream, bool byteByByte, List<byte[]> rejected)
        {
            var decoder = new LANTAVEXPacketDecoderV2<TestPacket>(_helper, reverseMode, true, 1024);
            var events = new List<string>();
            decoder.PacketDecoded += (s, p) => events.Add(p is MeasurementPacket m ? "A" + m.Value : "B" + ((MessagePacket)p).Text);
            decoder.InvalidPacketDecoded += (s, e) =>
            {
                Assert.IsType<InvalidCRCException>(e.Exception);
                rejected.Add(e.Buffer);
                events.Add("rejected");
            };
            // Reverse mode consumes bytes last-first, so single-byte feeding must reverse the
            // stream itself; the buffer overload does that on its own.
            if (!byteByByte)
                decoder.Decode(stream, 0, stream.Length);
            else
                foreach (byte b in reverseMode ? stream.Reverse() : stream)
                    decoder.Decode(b);
            return events;
        }

        [Fact]
        public void StreamDecoding()
        {
            var (stream, corrupted) = BuildStream();
            var rejected = new List<byte[]>();

            Assert.Equal(new[] { "A1", "BB", "rejected", "A1" }, Run(false, stream, true, rejected));
            // The event carries exactly the bytes of the rejected frame.
            Assert.Equal(corrupted, rejected.Single());
        }

        [Fact]
        public void ReverseDecodingGoesOnAfterRejectedPacket()
        {
            var (stream, corrupted) = BuildStream();
            var rejected = new List<byte[]>();

            Assert.Equal(new[] { "A1", "rejected", "BB", "A1" }, Run(true, stream, false, rejected));
            Assert.Equal(corrupted, rejected.Single());
            // A longer stream does not overflow the window.
            byte[] longStream = Enumerable.Repeat(stream, 40).SelectMany(s => s).ToArray();
            // 40 copies of four frames give one event each, rejections included, for 160 in all.
            Assert.Equal(160, Run(true, longStream, false, rejected).Count);
        }
    }
}
