/*
 * Error-level IxvotorException under code _00094 with no inner exception, passing the slot, the
 * command text and the hex reply as its arguments.
 */
using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Primitives.Exceptions
{
    public class RecvDataInvalidException : IxvotorException
    {
        public RecvDataInvalidException(
            Module module, int slot, string command, string hexRecvData)
            : base(Level.ERROR, module, ErrorCode._00094, null, slot, command, hexRecvData)
        {
        }

    }
}
