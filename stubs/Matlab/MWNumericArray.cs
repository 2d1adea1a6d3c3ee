// Stand-in for the MATLAB runtime's numeric array, which cannot be had on these machines.
using System;

namespace MathWorks.MATLAB.NET.Arrays
{
    /// <summary>
    /// A two-dimensional numeric MATLAB array, stored row by row.
    /// </summary>
    public class MWNumericArray : MWArray
    {
        private readonly double[,] _Values;

        /// <summary>
        /// An array of <paramref name="rows"/> by <paramref name="columns"/> filled row by row from <paramref name="data"/>.
        /// </summary>
        public MWNumericArray(int rows, int columns, double[] data)
        {
            _Values = new double[rows, columns];
            for (int i = 0; i < rows * columns; i++)
            {
                _Values[i / columns, i % columns] = data[i];
            }
        }

        /// <summary>
        /// The values as double[rows, columns].
        /// </summary>
        public override Array ToArray()
        {
            return (double[,])_Values.Clone();
        }
    }
}
