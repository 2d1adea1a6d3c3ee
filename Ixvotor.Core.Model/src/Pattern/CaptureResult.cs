using System.Collections.Generic;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// Pattern采集数据
    /// </summary>
    public class CaptureResult
    {
        /// <summary>
        /// 对应到每一个Cycle的采集数据
        /// </summary>
        public Dictionary<long, char> DicCycleValue { get; set; }

        /// <summary>
        /// Site
        /// </summary>
        public int Site { get; set; }

        /// <summary>
        /// Pattern采集数据
        /// </summary>
        /// <param name="site">Site</param>
        /// <param name="dicCycleValue">采集结果[cycleIndex,Value]</param>
        public CaptureResult(int site, Dictionary<long, char> dicCycleValue)
        {
            // The dictionary is kept by reference, so later changes made by the caller show
            // through this result.
            Site = site;
            DicCycleValue = dicCycleValue;
        }
    }
}
