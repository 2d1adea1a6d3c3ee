using System.Collections.Generic;
using System.Threading;
using Ixvotor.Core.Model.Shmoo;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// Shmoo
    /// </summary>
    public interface IShmoo
    {
        /// <summary>
        /// 执行Shmoo
        /// </summary>
        /// <param name="shmooParam"></param>
        /// <param name="IsWriteErrorCycle"></param>
        /// <param name="token"></param>
        void Result(ShmooParameters shmooParam, bool IsWriteErrorCycle = false, CancellationToken token = default(CancellationToken));

        /// <summary>
        /// Pin Margin
        /// </summary>
        /// <param name="pinMargin"></param>
        /// <param name="IsWriteErrorCycle"></param>
        /// <param name="token"></param>
        void PinMargin(PinMarginParameters pinMargin, bool IsWriteErrorCycle = false, CancellationToken token = default(CancellationToken));

        /// <summary>
        /// VMin VMax
        /// </summary>
        /// <param name="vMinVMax"></param>
        /// <param name="IsWriteErrorCycle"></param>
        /// <param name="token"></param>
        void VMinVMax(VMinVMaxParameters vMinVMax, bool IsWriteErrorCycle = false, CancellationToken token = default(CancellationToken));

        /// <summary>
        /// 过滤错误数
        /// </summary>
        /// <param name="site"></param>
        /// <param name="pinNames"></param>
        /// <param name="sourceResults"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        List<ShmooToolSliceResult> FilterErrorCount(int site, string[] pinNames, List<ShmooToolSliceResult> sourceResults, CancellationToken token = default(CancellationToken));
    }
}
