using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.MixSignal
{
    /// <summary>
    /// Collected frames and converted values for one channel.
    /// </summary>
    public class TestDataInfo
    {
        public TestDataInfo()
        {
          
            // Both lists start empty so callers can Add without a null check.
            TestValues = new List<double>();
            RowData = new List<byte[]>();
        }
        /// <summary>
        /// 通道号
        /// </summary>
        public int ChannelNo { get; set; }
        /// <summary>
        /// AD DA 模式，暂时没有用
        /// </summary>
        public AnalogMode AnalogMode { get; set; }
        /// <summary>
        /// 采集次数
        /// </summary>
        public int TestValuesCount { get; set; }
        /// <summary>
        /// FPGA返回的数据集合  大小为 采集次数
        /// </summary>
        /// <returns>The row data.</returns>
        public List<byte[]> RowData { get; set; }

        /// <summary>
        /// 计算过的数据集合
        /// </summary>
        /// <returns>The test values.</returns>
        public List<double> TestValues { get; set; }
    }
}
