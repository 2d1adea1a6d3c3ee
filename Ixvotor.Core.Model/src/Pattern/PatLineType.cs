/*
 * Numbers eight kinds by position, from DRIVER = 0 to COMPAREM = 7. COMPAREM sits last rather than
 * beside the other compare kinds at 1 to 3, so the earlier values stay unchanged.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum PatLineType
    {
        DRIVER = 0,
        COMPAREH,
        COMPAREL,
        COMPAREX,
        MATCH,
        FREQ,
        CAPTRUE,
        COMPAREM,
    }
}
