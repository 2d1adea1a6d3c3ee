/*
 * Settings of one DAC channel group. They cover the sample rate and its unit, waveform type,
 * filter, gain, trigger, and a frequency with its unit, plus common and static voltages that each
 * carry their own unit.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Model.MixSignal
{
    public class DACInfo
    {
        public DummySignalGroupInfo SignalGroup { get; set; }

        /// <summary>
        /// A new list is made from SignalGroup on each read, and reading it throws if SignalGroup
        /// is null.
        /// </summary>
        public List<SignalInfo> Signals => SignalGroup.AllPins.ToList();

        public SampleUnit SampleUnit { get; set; } = SampleUnit.Hz;

        public double SampleFrequency { get; set; }
        public WaveformType WaveformType { get; set; } = WaveformType.RandomWave;

        /// <summary>
        /// Each voltage value is read together with its own unit property.
        /// </summary>
        public VoltageUnit CommonVoltageUnit { get; set; } = VoltageUnit.V;

        public double CommonVoltage { get; set; }

        public DACFilterRange DACFilterRange { get; set; } = DACFilterRange.Bypass;

        public GainRange GainRange { get; set; } = GainRange.G1;

        public TriggerMode TriggerMode { get; set; }

        public VoltageUnit StaticVoltageUnit { get; set; } = VoltageUnit.V;

        public double StaticVoltage { get; set; }

        public double Frequency { get; set; }

        public RomWaveFrequencyUnit RomWaveFrequencyUnit { get; set; } = RomWaveFrequencyUnit.HZ;
    }
}
