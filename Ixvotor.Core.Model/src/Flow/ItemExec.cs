namespace Ixvotor.Core.Model.Flow
{
    /// <summary>
    /// Flow执行模式
    /// TRUE：指的是在Modules/SHMOO中进行调用，用于指示Debug环境中所有Case均为PASS，优化运行速度。
    /// </summary>
    public enum ItemExec
    {
        /// <summary>
        /// 清除状态，初始化,非就绪状态
        /// </summary>
        Clear = 0,
        /// <summary>
        /// 通过状态
        /// </summary>
        PASS = 1,
        /// <summary>
        /// 失败状态
        /// </summary>
        FAIL = 2,
        /// <summary>
        /// 运行SHOMOO中不关心具体Item的结果
        /// </summary>
        TRUE = 3,
        /// <summary>
        /// 报警状态
        /// </summary>
        ALARM = 4
    }
}
