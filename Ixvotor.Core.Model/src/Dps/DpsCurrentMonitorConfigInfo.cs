/*
 * Carries settings for sampling DPS channels. The sampling flags, the interval and the voltage and
 * current thresholds are get-only and fixed by the constructor. Pin names, channels and the two
 * ranges stay settable afterward. The constructor stores its arguments as given, with no range
 * checks.
 */
using Newtonsoft.Json;
using System;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Dps
{
    [DocBrowsable(DocBrowsableState.Never)]
    public class DpsCurrentMonitorConfigInfo
    {
        public bool EnSample { get; }
        public bool ClearDPSError { get; }

        public int SampleIntervalsMs { get; }
        /// <summary>
        /// if 电压monitor
        /// </summary>
        public double OverVoltageThresholdValue { get; }
        /// <summary>
        /// if 电压monitor
        /// </summary>
        public double UnderVoltageThresholdValue { get; }
        public double CurrentThresholdValue { get; }

        public string[] PinNames { get; set; }
        public int[] Channels { get; set; }
        /// <summary>
        /// Unless set after construction, the current range is _2mA and the voltage range is
        /// Normal.
        /// </summary>
        public DpsIRange Range { get; set; } = DpsIRange._2mA;
        public VRange VRange { get; set; } = VRange.Normal;

        public DpsCurrentMonitorConfigInfo(bool ensample,
            bool clearDPSError,
            int sampleIntervalMs,
            double overVoltageThresholdValue,
            double underVoltageThresholdValue,
            double currentThresholdValue)
        {
            EnSample = ensample;
            ClearDPSError = clearDPSError;
            SampleIntervalsMs = sampleIntervalMs;
            OverVoltageThresholdValue = overVoltageThresholdValue;
            UnderVoltageThresholdValue = underVoltageThresholdValue;
            CurrentThresholdValue = currentThresholdValue;
        }
    }
}
