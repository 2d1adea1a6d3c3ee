/*
 * Numbers seven gain steps 0 to 6 by position, from _0_point_125 to _8.
 */
namespace Ixvotor.Core.Model.MixSignal
{
    public enum ADCGainRange_HP
    {
        _0_point_125,
        _0_point_25,
        _0_point_5,
        _1,
        _2,
        _4,
        _8
    }
}
