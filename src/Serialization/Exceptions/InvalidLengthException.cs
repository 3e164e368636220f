/*
 * Signals data whose size does not fit what a reader expects. ToString prints only the type name
 * and message, without a stack trace.
 */
using System;

namespace LANTAVEX.Serialization.Exceptions
{
    public class InvalidLengthException : Exception
    {
        public InvalidLengthException() : base() { }

        public InvalidLengthException(string message) : base(message) { }

        public override string ToString()
        {
            return Message != null ? $"{nameof(InvalidLengthException)}: " + Message : nameof(InvalidLengthException);
        }
    }
}
