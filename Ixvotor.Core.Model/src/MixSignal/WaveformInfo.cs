/*
 * An empty class with only a parameterless constructor, holding no data.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.MixSignal
{
    public class WaveformInfo
    {
        public WaveformInfo()
        {
        }
    }
}
