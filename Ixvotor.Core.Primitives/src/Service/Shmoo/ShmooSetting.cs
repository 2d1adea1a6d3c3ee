/*
 * Plain settings holder for a shmoo run (site, AC timing and DPS names, and the X and Y axis
 * types), kept in ShmooModel.Setting.
 */
using Ixvotor.Core.Model.Shmoo;

namespace Ixvotor.Core.Primitives.Service.Shmoo
{
    /// <summary>
    /// This Is Shmoo Pararmeter
    /// </summary>
    internal class ShmooSetting
    {
        #region ==Properties==
        public int Site { get; set; }
        public string ACTimingName { get; set; }
        public string DPSName { get; set; }
        public XType XType { get; set; }
        public YType YType { get; set; }

        #endregion
    }
}
