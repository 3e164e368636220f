/*
 * Carries the bytes of a rejected packet together with the exception raised while decoding them;
 * both are set only in the constructor.
 */
using System;

namespace LANTAVEX.Decoding
{
    public class PacketDecoderErrorEventArgs
    {
        public byte[] Buffer
        {
            get;
        }

        public Exception Exception
        {
            get;
        }

        public PacketDecoderErrorEventArgs(byte[] buffer, Exception exception)
        {
            Buffer = buffer;
            Exception = exception;
        }
    }
}
