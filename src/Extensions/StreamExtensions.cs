/*
 * Reads fixed-size byte arrays from a stream, either forward from the current position or backward
 * up to it. It throws when fewer bytes than requested are available.
 */
using System;
using System.IO;

namespace LANTAVEX.Extensions
{
    public static class StreamExtensions
    {
        public static byte[] ReadExact(this Stream stream, int count)
        {
            var bytes = new byte[count];
            if (stream.ReadAtLeast(bytes, bytes.Length, false) != bytes.Length)
                throw new Exception("Невозможно прочитать нужное количество байт.");

            return bytes;
        }

        public static byte[] ReadBackExact(this Stream stream, int count)
        {
            var bytes = new byte[count];
            if (stream.ReadBack(bytes, 0, bytes.Length) != bytes.Length)
                throw new Exception("Невозможно прочитать нужное количество байт.");

            return bytes;
        }
        public static int ReadBack(this Stream stream, byte[] buffer, int offset, int count)
        {
            // Count is clamped to the bytes before the cursor: at position 3 with count 5, only 3
            // bytes are read, and ReadBackExact then throws.
            if (stream.Position < count) count = (int)stream.Position;

            stream.Position -= count;
            // Reads until all count bytes are in; the moved count is returned.
            stream.ReadExactly(buffer, offset, count);
            // Seeking back a second time leaves the cursor at the start of the bytes just read, so
            // repeated calls walk toward the stream start.
            stream.Position -= count;
            return count;
        }
    }
}
