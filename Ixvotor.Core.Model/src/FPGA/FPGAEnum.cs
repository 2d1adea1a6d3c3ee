using System;

namespace Ixvotor.Core.Model.FPGA
{
    /// <summary>
    /// Conversions of the FPGA delay lines.
    /// </summary>
    public class FPGAEnum
    {
        /// <summary>
        /// The number of whole delay steps in the fraction <paramref name="value"/> of a period,
        /// where a period holds <paramref name="coefficient"/> steps; for example 0.9 with 8 gives 7.
        /// </summary>
        public int GetIutputDelayValueResult(double value, int coefficient)
        {
            return (int)Math.Floor(value * coefficient);
        }
    }
}
