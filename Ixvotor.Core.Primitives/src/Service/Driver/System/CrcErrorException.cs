using Ixvotor.Core.Globalization;
using Ixvotor.Core.Primitives.Exceptions;

namespace Ixvotor.Core.Primitives.Service.Driver.System
{
    /// <summary>
    /// Raised when the CRC of a reply from a slot does not match its data: received data that
    /// cannot be accepted, reported like <see cref="RecvDataInvalidException"/>.
    /// </summary>
    public class CrcErrorException : RecvDataInvalidException
    {
        public CrcErrorException(Module module, int slot, string command, string hexRecvData)
            : base(module, slot, command, hexRecvData)
        {
        }
    }
}
