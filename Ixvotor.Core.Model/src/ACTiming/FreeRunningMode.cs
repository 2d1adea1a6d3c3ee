/*
 * Bundles an M value, a division count and a frequency, all set by the constructor and still
 * settable, with no checks.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.ACTiming
{
    [DocBrowsable(DocBrowsableState.Never)]
    public class FreeRunningMode
    {
        public FreeRunningMode(int m, double div, double freq)
        {
            MValue = m;
            divCount = div;
            Freq = freq;
        }
        public int MValue { get; set; }
        public double  divCount { get; set; }
        public double  Freq { get; set; }
    }
}
