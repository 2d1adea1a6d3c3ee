/*
 * Plain exception type with the usual empty, message and message-plus-inner constructors; it adds
 * no members of its own.
 */
using System;

namespace Ixvotor.Core.Primitives.Exceptions
{
    public class BreakpointException : Exception
    {
        public BreakpointException()
        {
        }

        public BreakpointException(string message) : base(message)
        {
        }

        public BreakpointException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
