/*
 * Has two modes by position: HighPrecision = 0, which is the default, and HighSpeed = 1.
 */
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum PerformanceMode
    {
        HighPrecision,
        HighSpeed
    }
}
