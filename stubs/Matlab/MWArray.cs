// Stand-in for the MATLAB runtime's array base type, which cannot be had on these machines.
// It holds the values only, as the callers in MixSignalService use them.
using System;

namespace MathWorks.MATLAB.NET.Arrays
{
    /// <summary>
    /// A MATLAB array: the base of every array passed to or returned by a compiled MATLAB function.
    /// </summary>
    public abstract class MWArray
    {
        /// <summary>
        /// The values as a .NET array of the array's own shape.
        /// </summary>
        public abstract Array ToArray();

        /// <summary>
        /// A scalar argument, such as a length.
        /// </summary>
        public static explicit operator MWArray(int value)
        {
            return new MWNumericArray(1, 1, new double[] { value });
        }
    }
}
