/*
 * Exception whose ToString returns only its type name, without message or stack trace.
 */
using System;

namespace LANTAVEX.Packets.Helper.Exceptions
{
    public class UnknownPacketException : Exception
    {
        public override string ToString()
        {
            return "UnknownPacketException";
        }
    }
}
