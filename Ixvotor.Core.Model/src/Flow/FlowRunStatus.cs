namespace Ixvotor.Core.Model.Flow
{
    /// <summary>
    /// Flow运行时状态
    /// </summary>
    public enum FlowRunStatus
    {
        /// <summary>
        /// 就绪状态
        /// </summary>
        Idle = 0x0,
        /// <summary>
        /// 运行状态
        /// </summary>
        Running = 0x1,
        /// <summary>
        /// 等待状态
        /// </summary>
        Waitting = 0x2,
        /// <summary>
        /// 已完成一个循环
        /// </summary>
        LoopFinished = 0x3
    }
}
