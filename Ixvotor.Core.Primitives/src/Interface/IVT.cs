using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.VT;


namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// VT通道接口。
    /// </summary>
    public interface IVT : IService<IVTCommandFactory, IVTHardware>
    {

        /// <summary>
        /// Returns a VTInfo for the named VT.
        /// </summary>
        VTInfo Clone(string vtName);
        /// <summary>
        /// 创建IVTBatch
        /// </summary>
        /// <returns>模拟Pin资源</returns>
        IVTBatch CreateBatch();
        /// <summary>
        /// 设置模拟Pin脚的负载模式 Vref、Rload(VTInfo类型传入)
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="vt"></param>
        void UpdateVT(string[] pinNames, VTInfo vt);
        /// <summary>
        /// 设置模拟Pin脚的负载模式 Vref、Rload
        /// </summary>
        /// <param name="pinNames"></param>
        /// <param name="vRef"></param>
        /// <param name="rLoad"></param>
        void UpdateVT(string[] pinNames, double vRef, double rLoad);
    }
}
