/*
 * Maps a DPS current range to a relay state: the four ranges up to _2mA use INT, _60mA uses _60MA
 * and _1A uses EXT.
 */
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Enums;

namespace Ixvotor.Core.Model.Dps
{
    public static class ExtensionMethods
    {
        public static DpsRelayState GetDpsRelayMode(this DpsIRange range)
        {
            switch (range)
            {
                case DpsIRange._5uA:
                case DpsIRange._20uA:
                case DpsIRange._200uA:
                case DpsIRange._2mA:
                    return DpsRelayState.INT;
                case DpsIRange._60mA:
                    return DpsRelayState._60MA;
                case DpsIRange._1A:
                    return DpsRelayState.EXT;
                // Range values not listed fall back to EXT, the same as _1A.
                default:
                    return DpsRelayState.EXT;
            }
        }
    }
}
