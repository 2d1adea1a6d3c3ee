// Part of TesterStandIn, the stand-in for the tester hardware (see TesterStandIn.cs).
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Stubs.TesterStandIn
{
    /// <summary>
    /// What one PPMU channel was told to do (0x50-0x56). The PPMU reaches the pin only while the
    /// pin relay (<see cref="PinState.Relay"/>) is PPMU, or during a setting measure.
    /// </summary>
    public sealed class PpmuChannelState : SourceChannelState
    {
        /// <summary>
        /// Power-up: FZMV (high impedance).
        /// </summary>
        public PpmuMode Mode { get; set; } = PpmuMode.FZMV;

        public PpmuIRange IRange { get; set; } = PpmuIRange._2mA;

        /// <summary>
        /// Register flag of the last force (bit0 system, bit1 mode/range, bit2 DAC).
        /// </summary>
        public int RegFlag { get; set; }

        /// <summary>
        /// Signal generator (0x5C/0x5D): running, and its parameters (amplitude peak to peak).
        /// </summary>
        public bool GeneratorOn { get; set; }

        public SignalType GeneratorType { get; set; }

        public double GeneratorHz { get; set; }

        public double GeneratorAmplitude { get; set; }

        public double GeneratorOffset { get; set; }

        public double GeneratorDuty { get; set; }

        /// <summary>
        /// Digitiser (0x5E): samples asked for and their interval in microseconds.
        /// </summary>
        public int DigitiserSamples { get; set; }

        public double DigitiserIntervalUs { get; set; }
    }
}
