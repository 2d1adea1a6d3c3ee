using System;
using System.Collections.Generic;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// 模拟数据拉取
    /// </summary>
    public interface IPullingAnalogData : IDisposable
    {
        /// <summary>
        /// 拉取指定数量的点
        /// </summary>
        /// <param name="pointCount"></param>
        /// <returns></returns>
        List<Point> Pull(int pointCount);

        /// <summary>
        /// 取消拉取
        /// </summary>
        void Cancel();
    }
}
