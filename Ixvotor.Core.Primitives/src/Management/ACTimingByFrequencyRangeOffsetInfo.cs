/*
 * Holds one parsed offset row: a delay that applies between a minimum and a maximum frequency.
 */
using Ixvotor.Core.Globalization;

namespace Ixvotor.Core.Primitives.Management
{
    public class ACTimingByFrequencyRangeOffsetInfo
    {

        #region public properties 
        public double Delay { get; set; }

        public double MinFrequency { get; set; }

        public double MaxFrequency { get; set; }
        #endregion 
    }
}
