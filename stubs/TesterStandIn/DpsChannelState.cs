// Part of TesterStandIn, the stand-in for the tester hardware (see TesterStandIn.cs).
using Ixvotor.Core.Model.Dps;

namespace Ixvotor.Stubs.TesterStandIn
{
    /// <summary>
    /// What one DPS channel was told to do (0x40-0x43, 0xE4) and the load it drives.
    /// </summary>
    public sealed class DpsChannelState : SourceChannelState
    {
        /// <summary>
        /// Power-up: FZMV (high impedance).
        /// </summary>
        public DpsMode Mode { get; set; } = DpsMode.FZMV;

        public DpsIRange IRange { get; set; } = DpsIRange._60mA;

        /// <summary>
        /// Output relay. Power-up: INT (connected to the DUT supply pin).
        /// </summary>
        public DpsRelayState Relay { get; set; } = DpsRelayState.INT;

        /// <summary>
        /// DUT model: the load resistor on this supply pin, to ground.
        /// </summary>
        public double LoadOhms { get; set; } = 1000;

        /// <summary>
        /// First channel of the gang this channel belongs to (0 = not ganged), and the gang size.
        /// </summary>
        public int GangFirst { get; set; }

        public int GangCount { get; set; }

        /// <summary>
        /// Current-monitor configuration (0x46), kept as sent.
        /// </summary>
        public byte[] CurrentMonitorConfig { get; set; }

        public bool IsConnected => Relay == DpsRelayState.EXT || Relay == DpsRelayState.INT || Relay == DpsRelayState._60MA;
    }
}
