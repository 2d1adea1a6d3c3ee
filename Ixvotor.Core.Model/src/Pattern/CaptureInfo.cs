using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.Pattern
{
    /// <summary>
    /// Capture description for one pattern: the signal names and the captured cycle indexes per
    /// key.
    /// </summary>
    [DocBrowsable(DocBrowsableState.Hide)]
    public class CaptureInfo : IPatternNameProperty
    {
        #region 属性

        public string PatternName { get; set; }
        public List<string> SignalNames { get; set; }
        public int GrabDeep { get; set; }
        /// <summary>
        /// Created empty, so GetGrabDeep can run before any entry is added and yields 0.
        /// </summary>
        public Dictionary<string, List<long>> DicCapInfo { get; set; } = new Dictionary<string, List<long>>();

        #endregion 属性

        #region 函数

        public CaptureInfo()
        {
        }

        /// <summary>
        /// 判断采集每个引脚采集的深度
        /// </summary>
        public void GetGrabDeep()
        {
            // Sums the list counts across all capture types: each captured cycle takes one memory
            // record that holds every pin, so 3 and 5 entries give GrabDeep 8. Throws if any list
            // is null.
            int deep = 0;
            foreach (var pair in DicCapInfo)
            {
                deep += pair.Value.Count;
            }

            GrabDeep = deep;
        }

        #endregion 函数
    }
}
