/*
 * Encodes temperature readings into framed packets, decodes them back from one byte stream, and
 * stores the decoded values in a project file. ThermometerHelper ties the Units enum and the CCITT
 * CRC to the packet class marked with PacketQualifiers. The same helper instance encodes the
 * frames and is handed to the decoder. Decoded packets reach a list through the PacketDecoded
 * event, and the second half writes that list as points and reads them back after reopening the
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANTAVEX.CRC;
using LANTAVEX.Decoding;
using LANTAVEX.IO.Files.Proj;
using LANTAVEX.IO.Hierarchy;
using LANTAVEX.IO.Streams;
using LANTAVEX.Packets;
using LANTAVEX.Packets.Attributes;
using LANTAVEX.Packets.Helper;
using LANTAVEX.Serialization;

namespace LANTAVEX.Example
{
    // The caller's part: its units enum, its packet class and a concrete helper.
    public enum Units : byte { Thermometer = 1 }

    public enum Commands : byte { Temperature = 1 }

    [PacketQualifiers(Units.Thermometer, Commands.Temperature)]
    public class TemperaturePacket : LANTAVEXPacket
    {
        [SerializableField(0)] public override byte Unit { get; set; }
        [SerializableField(1)] public override byte Command { get; set; }
        [SerializableField(2)] public double Celsius { get; set; }
    }

    public class ThermometerHelper : LANTAVEXHelperV2
    {
        public ThermometerHelper() : base(typeof(Units), Polynom.CCITT) { }

        // The unit and command are the first two bytes of a packet.
        protected override List<object> GetQualifiers(byte[] buffer, int offset, int length)
            => new List<object> { buffer[offset], buffer[offset + 1] };

        /// <summary>
        /// Fills Unit and Command from the class's PacketQualifiers, so it has to run before
        /// EncodePacket; otherwise both stay at zero.
        /// </summary>
        public override void SetQualifiers(LANTAVEXPacket packet)
        {
            packet.Unit = GetPacketUnit(packet.GetType());
            packet.Command = GetPacketCommand(packet.GetType());
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var helper = new ThermometerHelper();
            long start = new DateTime(2026, 1, 1).Ticks;

            // 1. Four measurements framed with time stamps, and a corrupted copy of the second one.
            var frames = new List<byte[]>();
            for (int i = 0; i < 4; i++)
            {
                // Readings are 20, 20.5, 21 and 21.5 °C, one second apart, so their X values later
                // come out as 0 to 3 seconds.
                var packet = new TemperaturePacket { Celsius = 20 + i * 0.5, TimeStamp = start + i * TimeSpan.TicksPerSecond };
                helper.SetQualifiers(packet);
                frames.Add(helper.EncodePacket(packet, true));
            }
            byte[] corrupted = (byte[])frames[1].Clone();
            // Byte 12 lies in the Celsius value after the 8-byte time stamp, unit and command, so
            // this copy fails its CRC check and goes to InvalidPacketDecoded instead of
            // PacketDecoded.
            corrupted[12] ^= 0xFF;
            frames.Insert(2, corrupted);
            byte[] stream = frames.SelectMany(f => f).ToArray();

            var decoded = new List<TemperaturePacket>();
            var decoder = new LANTAVEXPacketDecoderV2<TemperaturePacket>(helper, false, true, 1024);
            decoder.PacketDecoded += (s, p) =>
            {
                decoded.Add(p);
                Console.WriteLine($"decoded:  {new DateTime(p.TimeStamp):HH:mm:ss} {p.Celsius} °C");
            };
            decoder.InvalidPacketDecoded += (s, e) =>
                Console.WriteLine($"rejected: {LANTAVEXHelperV2.ByteArrayToString(e.Buffer, " ")}({e.Exception.Message})");
            // One call over the whole buffer raises PacketDecoded four times and
            // InvalidPacketDecoded once, in stream order.
            decoder.Decode(stream, 0, stream.Length);

            // 2. The decoded values, seconds from the start against degrees, in a new project.
            string folder = args.Length > 0 ? args[0] : Directory.CreateTempSubdirectory("lantavex-").FullName;
            // Needed when the folder comes from the command line and does not exist yet; for an
            // existing folder it changes nothing.
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "example" + ProjFile.Extension);

            // The X type is decimal to match the seconds written below.
            ProjFile project = ProjFile.Create(path, typeof(decimal));
            IPointStream temperatures = project.AddPointStream("Temperature", typeof(double));
            // Dividing the tick difference as a decimal keeps fractions of a second; the third
            // reading gives 2 × TicksPerSecond / TicksPerSecond = 2.
            foreach (TemperaturePacket p in decoded)
                temperatures.Write((decimal)(p.TimeStamp - start) / TimeSpan.TicksPerSecond, p.Celsius);
            project.Close();

            project = ProjFile.Open(path, OpenMode.Read);
            temperatures = (IPointStream)project.Entries["Temperature"];
            Console.WriteLine($"project {path}: {temperatures.Length} points");
            // Reads from the smallest to the largest stored X, which covers every point written
            // above.
            foreach (var point in temperatures.Read(temperatures.XMin, Rounding.Ceiling, temperatures.XMax, Rounding.Floor))
                Console.WriteLine($"point:    {point.X} s {point.Y} °C");
            project.Close();
        }
    }
}
