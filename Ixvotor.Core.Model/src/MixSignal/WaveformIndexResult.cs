using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.MixSignal
{
    /// <summary>
    /// Dynamic and static figures for one channel, each stored as an int, so fractional dB values
    /// are truncated or rounded before they are stored here.
    /// </summary>
    public class WaveformIndexResult
    {
        public int ChannelNo { get; set; }

        /// <summary>
        /// 信噪比
        /// </summary>
        public int SNR { get; set; }
        /// <summary>
        /// 噪声和失真比
        /// </summary>
        public int SINDA { get; set; }
        /// <summary>
        /// 有效位数
        /// </summary>
        public int ENOB { get; set; }
        /// <summary>
        /// 总谐波失真波形(dB)
        /// </summary>
        public int THD { get; set; }
        /// <summary>
        /// 无杂散动态范围(dB)
        /// </summary>
        public int SFDR { get; set; }
        /// <summary>
        /// 静态指标增益误差
        /// </summary>
        public int SFIG { get; set; }
    }
}
