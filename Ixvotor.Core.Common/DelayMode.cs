namespace Ixvotor.Core.Common
{
    /// <summary>
    /// 延时方式。Unreliable 交给系统调度休眠，精度取决于系统时钟；Reliable 忙等到时间点，精度高但占用 CPU。
    /// </summary>
    public enum DelayMode
    {
        Unreliable = 0,
        Reliable = 1
    }
}
