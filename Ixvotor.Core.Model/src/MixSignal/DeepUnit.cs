/*
 * Unit1 = 0 is the default value, and Unit2 follows as 1.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum DeepUnit
    {
        Unit1=0,
        Unit2,
    }
}
