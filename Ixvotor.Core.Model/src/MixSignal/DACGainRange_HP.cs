/*
 * Numbers six gain steps 0 to 5 by position, from _0_point_5 to _4.
 */
namespace Ixvotor.Core.Model.MixSignal
{
    public enum DACGainRange_HP
    {
        _0_point_5,
        _1,
        _1_point_6,
        _2,
        _2_point_4,
        _4
    }
}
