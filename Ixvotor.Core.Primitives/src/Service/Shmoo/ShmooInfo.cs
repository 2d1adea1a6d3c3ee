/*
 * Holds one measured shmoo point: the X and Y values applied and the result word returned for
 * them, all fixed at construction.
 */
namespace Ixvotor.Core.Primitives.Service.Shmoo
{
    internal class ShmooInfo
    {
        #region ==Properties==

        public double XValue { get; }
        public double YValue { get; }
        /// <summary>
        /// public result of onesite
        /// </summary>
        public uint Result { get; }
        #endregion

        #region ==Constructor==
        public ShmooInfo(double x, double y, uint result)
        {
            XValue = x;
            YValue = y;
            Result = result;
        }
        #endregion
    }
}
