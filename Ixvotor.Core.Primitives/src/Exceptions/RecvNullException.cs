/*
 * Error-level IxvotorException under code _00093 with no inner exception, carrying only the slot
 * and the command.
 */
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Primitives.Exceptions
{
    public class RecvNullException : IxvotorException
    {
        public RecvNullException(Module module, int slot, string command)
            : base(Level.ERROR, module, ErrorCode._00093, null, slot, command)
        {
        }
    }
}
