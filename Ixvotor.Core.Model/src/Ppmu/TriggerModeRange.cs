using Ixvotor.Core.Model.Enums;

namespace Ixvotor.Core.Model.Ppmu
{
    /// <summary>
    /// 设置波形的VRange、IRange模式
    /// </summary>
    public class TriggerModeRange
    {
        /// <summary>
        /// 设置波形
        /// </summary>
        /// <param name="ppmuMode">通道模式</param>
        /// <param name="iRange">电流量程</param>
        /// <param name="vRange">电压量程</param>
        /// <param name="IROffsetCurrent">量程电流偏移值</param>
        public TriggerModeRange(PpmuMode ppmuMode, PpmuIRange iRange, VRange vRange,double IROffsetCurrent = 0)
        {
            // The range offset defaults to 0, so a caller that skips calibration gets an
            // uncorrected current range.
            PpmuMode = ppmuMode;
            PpmuIRange = iRange;
            VRange = vRange;
            this.IROffsetCurrent = IROffsetCurrent;
        }

        /// <summary>
        /// 量程电流偏移值。
        /// 用于电流校准。校准后量程电流可能会发生偏移。
        /// 根据测量的后的电流值重新计算得到。
        /// </summary>
        public double IROffsetCurrent { get; set; }

        /// <summary>
        /// 测量模式 电源 电压 电流测量
        /// </summary>
        public PpmuMode PpmuMode { get; set; }

        /// <summary>
        /// 电流量程
        /// </summary>
        public PpmuIRange PpmuIRange { get; set; }

        /// <summary>
        /// 电压量程
        /// </summary>
        public VRange VRange { get; set; }
    }
}
