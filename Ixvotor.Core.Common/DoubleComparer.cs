using System;

namespace Ixvotor.Core.Common
{
    /// <summary>
    /// Compares doubles that come from arithmetic, where bit-exact equality is too strict.
    /// </summary>
    public static class DoubleComparer
    {
        /// <summary>
        /// Largest difference still counted as equal.
        /// </summary>
        private const double Tolerance = 1e-9;

        public static bool Equals(double x, double y)
        {
            return Math.Abs(x - y) < Tolerance;
        }
    }
}
