/*
 * Settings of one ADC channel group. They cover the sample rate and its unit, sample mode,
 * averaging, sample depth and its unit, filter, gain, coupling, trigger, and a frequency with its
 * unit.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Model.MixSignal
{
    public class ADCInfo
    {
        public DummySignalGroupInfo SignalGroup { get; set; }

        /// <summary>
        /// Built again from SignalGroup on every read. Changing the returned list does not change
        /// the group, and reading it while SignalGroup is null throws.
        /// </summary>
        public List<SignalInfo> Signals => SignalGroup.AllPins.ToList();

        public int ADCNum { get; set; }

        public SampleUnit SampleUnit { get; set; } = SampleUnit.Hz;

        public double SampleFrequency { get; set; }

        public SampleMode SampleMode { get; set; } = SampleMode.Normal;

        public double AverageNum { get; set; }

        public SampleDepthUnit SampleDepthUnit { get; set; } = SampleDepthUnit._1K;

        public double SampleDepth { get; set; }

        public ADCFilterRange ADCFilterRange { get; set; } = ADCFilterRange.Bypass;

        public GainRange GainRange { get; set; } = GainRange.G1;

        public CouplingMode CouplingMode { get; set; } = CouplingMode.AC;

        public TriggerMode TriggerMode { get; set; } 

        public double Frequency { get; set; }

        public RomWaveFrequencyUnit RomWaveFrequencyUnit { get; set; } = RomWaveFrequencyUnit.HZ;

    }

    public enum SampleUnit
    {
        /// <summary>
        /// The members start at 1, so default(SampleUnit) is 0 and names no unit. This is why the
        /// properties set Hz explicitly.
        /// </summary>
        Hz = 1,
        KHz = 2,
        MHz = 3,
        GHz = 4,
    }
}
