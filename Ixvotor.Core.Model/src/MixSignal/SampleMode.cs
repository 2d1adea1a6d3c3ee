/*
 * Normal is 1, Average 2 and Distribute 3; zero is not a member.
 */
using Ixvotor.Core.Model.Interfaces;
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Model.MixSignal
{
    public enum SampleMode
    {
        Normal=1,
        Average,
        Distribute
    }
}
