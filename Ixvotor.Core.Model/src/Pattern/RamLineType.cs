/*
 * Numbers five kinds from RamLineDefault = 0 to RamLineDriver = 4, each with one alias declared on
 * the last line. Because of the aliases, ToString on a value may return either of its names.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum RamLineType
    {
        RamLineDefault=0,
        RamLineHead,
        RamLineCompX,
        RamLineComp,
        RamLineDriver,
        DATA = RamLineDefault, TCR_HEAD = RamLineHead, COMPARE_X_CMD = RamLineCompX, COMPARE_CMD = RamLineComp, DRIVER_CMD = RamLineDriver
    }
}
