/*
 * Error-level IxvotorException under code _00092, passing the slot, the command, and the expected
 * and actual lengths as arguments.
 */
using Ixvotor.Core.Common;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Primitives.Exceptions
{
    public class RecvDataLengthMismatchException : IxvotorException
    {
        public RecvDataLengthMismatchException(
            Module module, int slot, string command, int expected, int actual)
            : base(Level.ERROR, module, ErrorCode._00092, null, slot, command, expected, actual)
        {
        }

        /// <summary>
        /// This overload turns the received bytes into a hex string and wraps it in a plain inner
        /// exception, so the data travels with the error.
        /// </summary>
        public RecvDataLengthMismatchException(
            Module module, int slot, string command, int expected, int actual, byte[] data)
            : base(Level.ERROR, module, ErrorCode._00092, new System.Exception(HexHelper.ByteToHexStr(data, true)), slot, command, expected, actual)
        {
        }
    }
}
