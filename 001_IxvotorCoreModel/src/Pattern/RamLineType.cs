using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum RamLineType
    {
        /// <summary>
        /// These are positional from 0, so RamLineDriver is 4. Reordering changes the stored
        /// values.
        /// </summary>
        RamLineDefault=0,
        RamLineHead,
        RamLineCompX,
        RamLineComp,
        RamLineDriver
    }
}
