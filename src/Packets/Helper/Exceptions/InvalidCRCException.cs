/*
 * Exception for a failed CRC check; ToString prefixes the message with the type name, or returns
 * the bare name when Message is null.
 */
using System;

namespace LANTAVEX.Packets.Helper.Exceptions
{
    public class InvalidCRCException : Exception
    {
        public InvalidCRCException()
            : base()
        {
        }

        public InvalidCRCException(string message)
            : base(message)
        {
        }

        public override string ToString()
        {
            if (Message != null)
                return "InvalidCRCException: " + Message;
            else
                return "InvalidCRCException";
        }
    }
}
