using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Hardware;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// 服务接口
    /// </summary>
    /// <typeparam name="T1">指令工厂类型</typeparam>
    /// <typeparam name="T2">硬件类型</typeparam>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface IService<T1, T2>
        where T1 : ICommandFactory<T2>
        where T2 : IHardware
    {
        /// <summary>
        /// 指令工厂
        /// </summary>
        T1 CommandFactory { get; }

        /// <summary>
        /// 硬件
        /// </summary>
        T2 Hardware { get; }
    }
}
