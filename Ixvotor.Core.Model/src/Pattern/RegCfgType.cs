/*
 * Numbers eleven kinds by position, from CH = 0 to TFX = 10. Only CH has an explicit value, so
 * inserting a member shifts every later value.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum RegCfgType
    {
        CH=0,
        VOHVOL,
        SYSTEMCLK,
        SAMPLE,
        OSRODR,
        DELAYTIME,
        FREERUN,
        FLOW,
        PRBS,
        ONORIO,
        TFX
    }
}
