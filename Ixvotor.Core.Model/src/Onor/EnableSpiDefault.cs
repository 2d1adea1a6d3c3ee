/*
 * Bundles one operation's codes as enum members; (int)OnorCmdCode yields 0x728D.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Onor
{
    public enum EnableSpiDefault
    {
        OperationType = 0x0004,
        OnorStateCode = 0X05,
        OnorCmdCode = 0x728D
    }
}
