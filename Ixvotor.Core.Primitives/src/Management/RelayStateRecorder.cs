/*
 * Records relay states for one slot: one entry for each instrument channel from 1 to the range
 * maximum, and 64 DPS channel entries. Channel numbers are 1-based and map to array index channel
 * − 1, so channel 0 or a channel above the array size throws IndexOutOfRangeException. Instrument
 * channels start Closed and DPS channels start Breaking. The MarkTest state is protected from
 * ordinary instrument updates until ClearMarkRelayStatus returns it to the starting state.
 */
using System.Collections.Concurrent;
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Common;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Relay;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// Dps继电器状态记录
    /// </summary>
    public struct DpsRelayStatus
    {
        /// <summary>
        /// Dps通道
        /// </summary>
        public int DpsChannel;

        /// <summary>
        /// Dps继电器状态
        /// </summary>
        public DpsRelayState DpsRelayState;

        /// <summary>
        /// 继电器状态说明
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Produces a one-line summary of the DPS channel and its relay state.
            return $"Channel: {DpsChannel}, State: {DpsRelayState}";
        }
    }

    /// <summary>
    /// 继电器状态
    /// </summary>
    public class RelayStatus
    {
        /// <summary>
        /// 通道
        /// </summary>
        public int Channel { get; set; }

        /// <summary>
        /// 继电器状态
        /// </summary>
        public RelayState RelayState { get; set; }

        /// <summary>
        /// 继电器状态说明
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"Channel: {Channel}, State: {RelayState}";
        }
    }

    /// <summary>
    /// 继电器状态记录器
    /// </summary>
    public class RelayStateRecorder
    {
        #region 私有字段
        /// <summary>
        /// Dps通道数量
        /// </summary>
        private const int DPS_CHANNEL_COUNT = 64;
        /// <summary>
        /// 通道范围
        /// </summary>
        private readonly RangeInt _channelRange;
        /// <summary>
        /// 通道继电器状态数组，用于释放功能
        /// </summary>
        private RelayState[] RelayStatesArray;
        #endregion

        /// <summary>
        /// Slot number given at construction.
        /// </summary>
        public int SlotNo { get; }
        /// <summary>
        /// Dps通道继电器状态数组
        /// </summary>
        public DpsRelayStatus[] DpsRelayStateArray
        { get; private set; }
        /// <summary>
        /// 仪器通道继电器状态数组
        /// </summary>
        public RelayStatus[] InstrumentRelayArray
        { get; private set; }
        /// <summary>
        /// 仪器通道数组
        /// </summary>
        public int[] Channels
        { get; private set; }
        /// <summary>
        /// 通道继电器状态数组，用于释放功能
        /// </summary>
        public RelayState[] RelayStates
        {
            // The getter copies the current states into the same preallocated array and returns it
            // every time, so an array obtained earlier is overwritten by the next read.
            get
            {

                for (int i = 0; i < InstrumentRelayArray.Length; i++)
                {
                    RelayStatesArray[i] = this.InstrumentRelayArray[i].RelayState;
                }
                return RelayStatesArray;
            }
        }

        /// <summary>
        /// 返回一个继电器状态记录器
        /// </summary>
        /// <param name="channelRange">通道范围</param>
        public RelayStateRecorder(int slotNo ,RangeInt channelRange)
        {
            this._channelRange = channelRange;
            this.SlotNo = slotNo;
            // Instrument and DPS records are built in the constructor, so no separate Initialize
            // call is needed before use.
            this.InitInstrumentRelayState();
            this.InitDpsRelayStatusRecorder();
        }


        /// <summary>
        /// 初始化通过通道给的继电器状态
        /// </summary>
        private void InitInstrumentRelayState()
        {
            // One record per channel 1..Max, with the range minimum not used. All records start
            // Closed.
            this.InstrumentRelayArray = new RelayStatus[this._channelRange.Max];
            for (int i = 0; i < this._channelRange.Max; i++)
            {
                RelayStatus relayStatus = new RelayStatus();
                relayStatus.Channel = i + 1;
                relayStatus.RelayState = RelayState.Closed;
                this.InstrumentRelayArray[i] = (relayStatus);
            }
            // Channels and RelayStatesArray are created here with the same length as
            // InstrumentRelayArray, which the RelayStates getter relies on.
            this.Channels = this.InstrumentRelayArray.Select(t => t.Channel).ToArray();
            this.RelayStatesArray = this.InstrumentRelayArray.Select(t => t.RelayState).ToArray();
        }

        /// <summary>
        /// 初始化dps继电器状态
        /// </summary>
        private void InitDpsRelayStatusRecorder()
        {
            // The DPS array has 64 entries no matter what the channel range is, and every entry
            // starts Breaking.
            this.DpsRelayStateArray = new DpsRelayStatus[DPS_CHANNEL_COUNT];
            for (var cha = 0; cha < DPS_CHANNEL_COUNT; cha++)
            {
                DpsRelayStatus dpsRelayStatus;
                // Both struct fields are assigned before the struct is copied into the array,
                // which the compiler requires for an unassigned local.
                dpsRelayStatus.DpsChannel = cha + 1;
                dpsRelayStatus.DpsRelayState = DpsRelayState.Breaking;
                this.DpsRelayStateArray[cha] = dpsRelayStatus;
            }
        }

        /// <summary>
        /// 初始化实例
        /// </summary>
        public void Initialize()
        {
            // Builds new arrays, so arrays that callers got from the properties before this call
            // no longer reflect later updates.
            this.InitInstrumentRelayState();
            this.InitDpsRelayStatusRecorder();
        }

        /// <summary>
        /// 清除测试标记
        /// </summary>
        public void ClearMarkRelayStatus()
        {
            for (var i = 0; i < this.InstrumentRelayArray.Length; i++)
            {
                var relay = this.InstrumentRelayArray[i];
                // RelayStatus is a class, so changing the local reference changes the entry held
                // in the array.
                if (relay.RelayState == RelayState.MarkTest)
                {
                    relay.RelayState = RelayState.Closed;
                }
            }

            for (var i = 0; i < this.DpsRelayStateArray.Length; i++)
            {
                // DpsRelayStatus is a struct, so it is changed through the array index. Changing a
                // local copy would not persist.
                if (this.DpsRelayStateArray[i].DpsRelayState == DpsRelayState.MarkTest)
                {
                    this.DpsRelayStateArray[i].DpsRelayState = DpsRelayState.Breaking;
                }
            }
        }

        /// <summary>
        /// 更新仪器通道继电器数据
        /// </summary>
        /// <param name="channels">通道s</param>
        /// <param name="statusFlag">状态码</param>
        public void UpdateInstrumentRelayStateArray(int[] channels, RelayState statusFlag)
        {
            // A null channel list is ignored. An empty one changes nothing.
            if (channels == null)
                return;
            for (var i = 0; i < channels.Length; i++)
            {
                var index = channels[i] - 1;
                // Channels marked MarkTest keep that state and are not updated until
                // ClearMarkRelayStatus runs.
                if (InstrumentRelayArray[index].RelayState != RelayState.MarkTest)
                {
                    InstrumentRelayArray[index].RelayState = statusFlag;
                    InstrumentRelayArray[index].Channel = channels[i];
                }
            }
            
        }

        /// <summary>
        /// 更新Dps控制器通道继电器数据
        /// </summary>
        /// <param name="channels">通道s</param>
        /// <param name="dpsRelayState">状态码</param>
        /// <param name="stopOnFail"></param>
        public void UpdateDpsStateArray(int[] channels, DpsRelayState dpsRelayState, bool stopOnFail)
        {
            // MarkTest is recorded only when stopOnFail is set. Unlike the instrument update, the
            // loop below overwrites a channel that is already MarkTest.
            if (channels == null || (!stopOnFail && dpsRelayState == DpsRelayState.MarkTest))
                return;

            for (var i = 0; i < channels.Length; i++)
            {
                var index = channels[i] - 1;
                // Changed through the array index because the element is a struct.
                DpsRelayStateArray[index].DpsRelayState = dpsRelayState;
                DpsRelayStateArray[index].DpsChannel = channels[i];
            }
        }

        /// <summary>
        /// 检查Dps send 的channels-状态是否发生变化
        /// 变化时返回false,不变化时返回true
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="dpsRelayState"></param>
        /// <returns></returns>
        public bool CheckDpsStateChange(int[] channels, DpsRelayState dpsRelayState = DpsRelayState.MarkTest)
        {
            // Returns true when every listed channel has the given state, which by default is
            // MarkTest. An empty array returns true, and a null array throws.
            for (var i = 0; i < channels.Length; i++)
            {
                var index = channels[i] - 1;
                if (DpsRelayStateArray[index].DpsRelayState != (dpsRelayState))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
