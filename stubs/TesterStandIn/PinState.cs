// Part of TesterStandIn, the stand-in for the tester hardware (see TesterStandIn.cs).
using System.Collections.Generic;
using Ixvotor.Core.Model.Relay;

namespace Ixvotor.Stubs.TesterStandIn
{
    /// <summary>
    /// One IO pin channel (1..256): its relay, DC levels, VT and AC timing, and the DUT pin load.
    /// </summary>
    public sealed class PinState
    {
        public int Channel { get; internal set; }

        /// <summary>
        /// Instrument relay. Power-up: FPGA (pin on the digital card).
        /// </summary>
        public RelayState Relay { get; set; } = RelayState.FPGA;

        /// <summary>
        /// DUT model: the pin's resistor to ground, seen by the PPMU.
        /// </summary>
        public double PinOhms { get; set; } = 100000;

        /// <summary>
        /// Levels as sent (VIH and VIL already multiplied by their gain). Power-up: 0 V.
        /// </summary>
        public double Vih { get; set; }

        public double Vil { get; set; }

        public double Voh { get; set; }

        public double Vol { get; set; }

        /// <summary>
        /// The other levels of 0x76 (VCH, VCL, VCompH, VCompL) by their DCLevelParaType number.
        /// </summary>
        public Dictionary<int, double> OtherLevels { get; } = new Dictionary<int, double>();

        /// <summary>
        /// Termination: VT voltage, load resistor and its mode, TMUX relay (0x68-0x6A).
        /// </summary>
        public double VtVolts { get; set; }

        public double VtOhms { get; set; }

        public int VtResistanceMode { get; set; }

        public int VtTmuxRelay { get; set; }

        /// <summary>
        /// Period of this channel from 0x81/0x82 in ns; 0 = the pattern clock (0x80).
        /// </summary>
        public double PeriodNs { get; set; }

        public int Fmt { get; set; }

        public int CompareMode { get; set; }

        public bool KeepAlive { get; set; }

        /// <summary>
        /// Edges of 0x81 in 1/32 steps of the period (32 = NA): drive on, data, return and off,
        /// compare open; and the clock divider (taps) of the channel.
        /// </summary>
        public int DriveOnStep { get; set; }

        public int DriveDataStep { get; set; }

        public int DriveReturnStep { get; set; }

        public int DriveOffStep { get; set; }

        public int OpenStep { get; set; }

        public int Taps { get; set; }

        /// <summary>
        /// Edge values of 0x81 as fractions of the period (0 when the factory sends only steps).
        /// </summary>
        public double DriveOn { get; set; }

        public double DriveData { get; set; }

        public double DriveReturn { get; set; }

        /// <summary>
        /// Compare window edges of 0x82 (1/32 period steps) and the cross value.
        /// </summary>
        public int CompareOpen { get; set; }

        public int CompareClose { get; set; }

        public int Cross { get; set; }
    }
}
