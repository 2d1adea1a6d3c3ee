/*
 * Frequency is 1 and Period is 2; the default value 0 names neither member.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum AxisType
    {
        Frequency=1,
        Period=2
    }
}
