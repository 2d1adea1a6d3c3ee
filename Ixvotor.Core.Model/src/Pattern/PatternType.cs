/*
 * Has only two real values, Onor = 0 and Ram = 1; every other name aliases one of them, so parsing
 * any alias yields 0 or 1.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    [DocBrowsable(DocBrowsableState.Never)]
    public enum PatternType
    {
        Onor = 0,
        Ram = 1,
        Nor = Onor, Normal = Onor, Burst = Onor, ONE = Onor, K7T12 = Onor,
        Dynamic = Ram, RealTime = Ram, ROW = Ram, T5800 = Ram
    }
}
