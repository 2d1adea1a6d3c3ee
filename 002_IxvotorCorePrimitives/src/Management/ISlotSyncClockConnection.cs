using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// Links the sync clocks of several slots.
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface ISlotSyncClockConnection
    {
        #region Synchronous clock
        /// <summary>
        /// 连接Slot之间的同步时钟
        /// </summary>
        bool ConnectSlotSyncClock(ref SlaveSlot slaveSlot, int retryConnectTimes = 3, int retryConnectInterval = 3);
        #endregion
    }
}
