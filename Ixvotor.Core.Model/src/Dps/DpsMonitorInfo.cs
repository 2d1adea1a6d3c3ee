/*
 * Holds one snapshot of DPS monitor results: three alarm flag arrays plus arrays of measured
 * voltage and current values. All five are set once by the constructor, and the properties cannot
 * be reassigned afterward.
 */
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Dps
{
    [DocBrowsable(DocBrowsableState.Never)]
    public class DpsMonitorInfo
    {
        public bool[] DpsOverVoltageAlarmArray { get; }
        public bool[] DpsUnderVoltageAlarmArray { get; }
        public bool[] DpsOverCurAlarmArray { get; }
        public double[] DpsVoltageValues { get; }
        public double[] DpsCurrentValues { get; }

        /// <summary>
        /// Stores the array references as passed, with no null or length checks. Because arrays are
        /// reference types, later changes to the caller's arrays show through these properties.
        /// </summary>
        public DpsMonitorInfo(bool[] dpsOverVoltageAlarmArray,
            bool[] dpsUnderVoltageAlarmArray,
            bool[] dpsOverCurAlarmArray,
            double[] dpsVoltageValues,
            double[] dpsCurrentValues)
        {
            DpsOverVoltageAlarmArray = dpsOverVoltageAlarmArray;
            DpsUnderVoltageAlarmArray = dpsUnderVoltageAlarmArray;
            DpsOverCurAlarmArray = dpsOverCurAlarmArray;
            DpsVoltageValues = dpsVoltageValues;
            DpsCurrentValues = dpsCurrentValues;
        }
    }
}
