// Part of TesterStandIn, the stand-in for the tester hardware (see TesterStandIn.cs).
using Ixvotor.Core.Model.Enums;

namespace Ixvotor.Stubs.TesterStandIn
{
    /// <summary>
    /// What a DPS or PPMU channel forces, besides its mode and current range: the voltage range,
    /// the value and the clamps.
    /// </summary>
    public abstract class SourceChannelState
    {
        public int Channel { get; internal set; }

        public VRange VRange { get; set; } = VRange.Normal;

        /// <summary>
        /// The value forced after the last step: force + (repeatCount - 1) x repeatOffset.
        /// </summary>
        public double Force { get; set; }

        /// <summary>
        /// Current clamps (used while forcing voltage); NaN = not set.
        /// </summary>
        public double IClampHigh { get; set; } = double.NaN;

        public double IClampLow { get; set; } = double.NaN;

        /// <summary>
        /// Voltage clamps (used while forcing current); NaN = not set.
        /// </summary>
        public double VClampHigh { get; set; } = double.NaN;

        public double VClampLow { get; set; } = double.NaN;

        /// <summary>
        /// Sets the high or low current clamp (<paramref name="current"/>) or voltage clamp.
        /// </summary>
        internal void SetClamp(bool current, bool isHigh, double value)
        {
            if (current)
            {
                if (isHigh)
                {
                    IClampHigh = value;
                }
                else
                {
                    IClampLow = value;
                }
            }
            else if (isHigh)
            {
                VClampHigh = value;
            }
            else
            {
                VClampLow = value;
            }
        }
    }
}
