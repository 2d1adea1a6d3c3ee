using System;
using System.Collections.Generic;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Model;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// Links the sync clocks of several slots.
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public interface ISlotSyncClockConnection : IDisposable
    {
        #region Synchronous clock
        /// <summary>
        /// 连接Slot之间的同步时钟
        /// </summary>
        bool ConnectSlotSyncClock(ref SlaveSlot slaveSlot, int retryConnectTimes = 3, int retryConnectInterval = 3);
        #endregion

        /// <summary>
        /// Sync Clock的Socket是否连接着
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// 连接到Sync Clock的socket
        /// </summary>
        /// <param name="socketDumpChannel"></param>
        /// <returns></returns>
        bool? Connect(ISocketDumpChannel socketDumpChannel);

        /// <summary>
        /// 发送SyncClock的指令给slot
        /// </summary>
        /// <param name="command"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        List<byte[]> Send(SyncClockCommands command, TimeSpan timeout = default(TimeSpan));

        /// <summary>
        /// 发送SyncClock的命令给slot,通过给定的命令和数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        byte[] Send(byte[] data, TimeSpan timeout = default);

        /// <summary>
        /// 从Sync Clock切换到数字卡上再断联。
        /// </summary>
        /// <returns></returns>
        void Disconnect();
    }
}
