/*
 * uV is 1, mV 2 and V 3; the value zero matches no unit.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum VoltageUnit
    {
        uV=1,
        mV,
        V
    }
}
