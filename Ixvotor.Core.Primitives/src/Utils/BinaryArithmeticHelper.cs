/*
 * Counts the set bits of a number by adding its lowest bit and shifting right until nothing is
 * left. For example, 11 (binary 1011) gives 3 after four passes, and 0 gives 0 without entering
 * the loop.
 */
namespace Ixvotor.Core.Primitives.Utils
{
    public static class BinaryArithmeticHelper
    {
        /// <summary>
        /// 二进制中 1 的数量
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static uint CountOnesInBinary(uint number)
        {
            uint count = 0;
            while (number != 0)
            {
                count += (number & 1);
                number >>= 1;
            }
            return count;
        }
    }
}
