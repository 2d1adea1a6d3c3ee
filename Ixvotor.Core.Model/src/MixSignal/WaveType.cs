/*
 * Primitive is 1 and WaveDefinition is 2; the default value 0 names neither.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum WaveType
    {
        Primitive=1,
        WaveDefinition
    }
}
