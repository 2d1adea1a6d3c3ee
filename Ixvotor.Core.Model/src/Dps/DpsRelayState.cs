/*
 * Relay states numbered 0 to 4. Breaking equals OPEN, and every Mark name equals ISMARK (3).
 */
namespace Ixvotor.Core.Model.Dps
{
    public enum DpsRelayState
    {
        OPEN = 0x0,
        EXT = 0x1,
        INT = 0x2,
        ISMARK = 0x3,
        _60MA = 0x4,
        Breaking = OPEN,
        Mark = ISMARK, MarkTest = ISMARK, MARKOPEN = ISMARK, DUT_FParameter_FasterMark = ISMARK
    }
}
