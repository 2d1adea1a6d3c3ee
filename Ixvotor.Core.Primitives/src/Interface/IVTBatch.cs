using Ixvotor.Core.Hardware.Interface;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// VT服务资源
    /// </summary>
    public interface IVTBatch : IBatch<IVTBatch>
    {

        /// <summary>
        /// 设置模拟Pin脚
        /// </summary>
        /// <param name="pins"></param>
        /// <returns></returns>
        IVTBatch SetPin(params string[] pins);
        /// <summary>
        /// 设置VTRef
        /// </summary>
        /// <param name="vRef"></param>
        IVTBatch SetVref(double vRef);
        /// <summary>
        /// 设置VTLaod
        /// </summary>
        /// <param name="rLoad"></param>
        IVTBatch SetRload(double rLoad);
    }
}
