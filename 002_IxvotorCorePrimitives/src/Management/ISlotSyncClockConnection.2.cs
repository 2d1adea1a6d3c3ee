using System;
using System.Collections.Generic;
using Ixvotor.Core.Communicate;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// Sync Clock的模块级Socket连接
    /// </summary>
    public interface ISlotSyncClockConnection : IDisposable
    {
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

    /// <summary>
    /// Values are explicit ints starting at zero, so Initialize is 0 and PreLoadPattern is 1.
    /// Reordering members changes the value each command carries.
    /// </summary>
    public enum SyncClockCommands : int
    {
        /// <summary>
        /// Zero is also default(SyncClockCommands), so an unset command reads as Initialize.
        /// </summary>
        Initialize = 0,
        PreLoadPattern
    }
}
