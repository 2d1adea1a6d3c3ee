// Part of TesterStandIn, the stand-in for the tester hardware (see TesterStandIn.cs).
using System;
using System.Collections.Generic;

namespace Ixvotor.Stubs.TesterStandIn
{
    /// <summary>
    /// Parameters of the device under test of one slot (see the top comment of TesterStandIn.cs).
    /// The per-pin loads are on the channel states (DpsChannelState.LoadOhms, PinState.PinOhms).
    /// Tests may change any of them.
    /// </summary>
    public sealed class DutModel
    {
        /// <summary>
        /// DPS channel that feeds the DUT's VDD.
        /// </summary>
        public int VddChannel { get; set; } = 1;

        /// <summary>
        /// The DUT works only with VDD at or above this voltage.
        /// </summary>
        public double VddMin { get; set; } = 1.0;

        /// <summary>
        /// The DUT keeps up only with a pattern period at or above this (ns).
        /// </summary>
        public double MinPeriodNs { get; set; } = 20;

        /// <summary>
        /// Pattern period (ns) before any AC timing was sent.
        /// </summary>
        public double DefaultPeriodNs { get; set; } = 100;

        /// <summary>
        /// A driven '1' is read as 1 only with VIH at or above this part of VDD, a driven '0' only
        /// with VIL at or below <see cref="InputLowRatio"/> of VDD.
        /// </summary>
        public double InputHighRatio { get; set; } = 0.7;

        public double InputLowRatio { get; set; } = 0.3;

        /// <summary>
        /// Faulty output pins: channel → stuck high (true, at VDD) or low (false, at 0 V).
        /// </summary>
        public Dictionary<int, bool> StuckAt { get; } = new Dictionary<int, bool>();

        /// <summary>
        /// Weak outputs: channel → the voltage its high level reaches (at most VDD).
        /// </summary>
        public Dictionary<int, double> OutputHighVolts { get; } = new Dictionary<int, double>();

        public double AmbientCelsius { get; set; } = 25;

        /// <summary>
        /// Board heating per watt delivered by its channels.
        /// </summary>
        public double CelsiusPerWatt { get; set; } = 2;
    }

    /// <summary>
    /// The electrical rules of the stand-in: a source forcing into a resistor to ground, and the
    /// ADC codes the project's ReadBackDataCalculator turns back into volts and amps.
    /// </summary>
    internal static class Electrics
    {
        public const double FULL_CODE = 65535;

        /// <summary>
        /// Volts and amps at a pin: <paramref name="forceVoltage"/> null means high impedance. The
        /// current limits apply while forcing voltage (then V = I·R), the voltage limits while
        /// forcing current (then I = V/R). Infinite ohms is an open output.
        /// </summary>
        public static (double Volts, double Amps) Solve(bool? forceVoltage, double value, double ohms,
            double iHigh, double iLow, double vHigh, double vLow)
        {
            if (forceVoltage == null)
            {
                return (0, 0);
            }
            bool open = double.IsPositiveInfinity(ohms);
            if (forceVoltage.Value)
            {
                if (open)
                {
                    return (value, 0);
                }
                double amps = Math.Max(iLow, Math.Min(iHigh, value / ohms));
                return (amps == value / ohms ? value : amps * ohms, amps);
            }
            if (open)
            {
                return (value > 0 ? vHigh : value < 0 ? vLow : 0, 0);
            }
            double volts = Math.Max(vLow, Math.Min(vHigh, value * ohms));
            return (volts, volts == value * ohms ? value : volts / ohms);
        }

        /// <summary>
        /// Inverse of ReadBackDataCalculator.CalcVoltage (25 V span) or CalcHighPrecisionVoltage
        /// (5 V span).
        /// </summary>
        public static int VoltsCode(double volts, double zeroCode, bool highPrecision)
        {
            return Clip(zeroCode + volts * FULL_CODE / (highPrecision ? 5 : 25));
        }

        /// <summary>
        /// Inverse of ReadBackDataCalculator.CalcCurrent: (code - zero)·5/65535/(2R).
        /// </summary>
        public static int AmpsCode(double amps, double zeroCode, double senseOhms)
        {
            return Clip(zeroCode + amps * 2 * senseOhms * FULL_CODE / 5);
        }

        public static int Clip(double code)
        {
            return (int)Math.Max(0, Math.Min(FULL_CODE, Math.Round(code)));
        }

        /// <summary>
        /// A limit that is not set (NaN) is no limit.
        /// </summary>
        public static double Or(double value, double otherwise)
        {
            return double.IsNaN(value) ? otherwise : value;
        }
    }
}
