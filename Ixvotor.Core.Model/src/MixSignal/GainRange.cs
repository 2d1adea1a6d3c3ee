/*
 * Starts at 1: _0_Point_25 is 1 and _0_Point_5 is 2, then G1 to G3 take 3 to 5.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum GainRange
    {
        _0_Point_25 = 1,
        _0_Point_5,
        G1,
        G2,
        G3
    }
}
