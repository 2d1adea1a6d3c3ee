using System.Collections.Generic;

namespace Ixvotor.Core.Primitives.Interface
{
    /// <summary>
    /// FreeRunningClock
    /// </summary>
    public interface IFreeRunningClock
    {
        /// <summary>
        /// 开启
        /// </summary>
        /// <param name="frequency"></param>
        /// <param name="pinNames"></param>
        void Start(double frequency, IEnumerable<string> pinNames);
        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="frequency"></param>
        /// <param name="pinNames"></param>
        void Stop(double frequency, IEnumerable<string> pinNames);
    }
}
