using System;

namespace Ixvotor.Core.Globalization
{
    /// <summary>
    /// An error with a message key and the arguments of that message; Message is the key
    /// followed by the arguments (see MessageFormatter).
    /// </summary>
    public class IxvotorException : Exception
    {
        /// <param name="level">severity</param>
        /// <param name="module">part that raises the error</param>
        /// <param name="key">message key, for example "_10010"</param>
        /// <param name="innerException">cause, or null</param>
        /// <param name="args">message arguments</param>
        public IxvotorException(Level level, Module module, string key, Exception innerException = null, params object[] args)
            : base(MessageFormatter.Format(level, module, key, args), innerException)
        {
        }

        /// <summary>
        /// A message with one argument, for callers that name it: the text the message is about
        /// (for example the line that failed to parse).
        /// </summary>
        public IxvotorException(Level level, Module module, string key, object message)
            : this(level, module, key, null, message)
        {
        }

        /// <summary>
        /// A message given by code; the key is the code's name (ErrorCode._70185 is "_70185").
        /// </summary>
        public IxvotorException(Level level, Module module, ErrorCode code, params object[] args)
            : this(level, module, code.ToString(), null, args)
        {
        }

        public IxvotorException(Level level, Module module, ErrorCode code, Exception innerException, params object[] args)
            : this(level, module, code.ToString(), innerException, args)
        {
        }
    }
}
