using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Primitives.Service.Ppmu
{
    /// <summary>
    /// PPMU ForceMeasure类型
    /// </summary>
    public enum AnalogAction
    {
        /// <summary>
        /// 启动信号发生器
        /// </summary>
        StartSignalGenerator,
        /// <summary>
        /// 停止信号发生器
        /// </summary>
        StopSignalGenerator,
        /// <summary>
        /// 执行图形信号采集
        /// </summary>
        ExecuteFigureSignalCollection        
    }

    /// <summary>
    /// PPMU信号状态
    /// </summary>
    public enum AnalogState
    {
        /// <summary>
        /// 空闲
        /// </summary>
        Idle,
        /// <summary>
        /// 繁忙
        /// </summary>
        Busy,
    }


}
