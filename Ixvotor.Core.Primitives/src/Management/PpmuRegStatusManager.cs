/*
 * Keeps, for one slot, the last PPMU settings sent to each channel: precision, mode/range and DAC
 * value. GetPpmuRegFlag compares a new request against these records and overwrites them with it.
 * It then returns a bit mask of the settings that differed on at least one channel. Initialize and
 * Reset put every record back to its "nothing sent" values, so the next request reports changes.
 */
using System.Collections.Generic;
using Ixvotor.Core.Common;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// Empty strings and a DAC value of -100 mean no setting has been recorded for the channel yet.
    /// </summary>
    public class PpmuChannelStatus
    {
        /// <summary>
        /// PPMU channel
        /// </summary>
        public int Channel { get; set; }
        public string ModeRange { get; set; }
        public double DacValue { get; set; }
        public string SystemReg { get; set; }

        public override string ToString()
        {
           // Produces a one-line summary of the record for logging.
           return $"Chanel: {Channel}, EdgeMode: {ModeRange}, DAC: {DacValue}, SYS: {SystemReg}";
        }

      
      

    }

    /// <summary>
    /// Record pin channel ppmu force reg  status
    /// </summary>
    public  class PpmuRegStatusManager
    {
        #region constant var
        /// <summary>
        /// 用于判断ppmu 强制电阻或者电压类型改变
        /// </summary>
        private const int MODERANGE_OFFSET = 1;

        /// <summary>
        /// 用于判断ppmu ppmu寄存器 增益、测量范围的变化 offset
        /// </summary>
        private const int SYSTEMREG_OFFSET = 0;

        /// <summary>
        /// 用于判断ppmu强制电压大小 offset
        /// </summary>
        private const int DAC_OFFSET = 2;

        /// <summary>
        /// 默认比较位，为0时说明不存在相同位
        /// </summary>
        private const int DEFAULT_VALUE = 1;

        /// <summary>
        /// 默认的的Dac值
        /// </summary>
        private const int DEFAULT_DACVALUE = -100;

        /// <summary>
        /// These two strings are the only SystemReg values stored and compared. isHighPrecision
        /// chooses between them.
        /// </summary>
        private const string HIGH_PRECISION = "High";

        private const string LOW_PRECISION = "Low";

        /// <summary>
        /// 配置未改变时返回4
        /// </summary>
        private const byte DEFAULT_FLAG = 0b100;

        /// <summary>
        /// 配置未改变时的状态值
        /// </summary>
        private const byte DEFAULT_NOCHANGE_FLAG = 0b000;
        #endregion

        /// <summary>
        /// 通道寄存器值范围
        /// </summary>
        private readonly RangeInt _ChannelRange;

        /// <summary>
        /// Keyed by channel number starting at 1.
        /// </summary>
        private IReadOnlyDictionary<int, PpmuChannelStatus> _PpmuRegStatusByChannelDictionary;

        public int SlotNo { get; }

        /// <summary>
        /// Creates a record for each channel from 1 up to channelRange.Max. The range minimum is
        /// not used, so Max 64 gives channels 1..64.
        /// </summary>
        public PpmuRegStatusManager(int slotNo ,RangeInt channelRange)
        {
            this._ChannelRange = channelRange;
            this.SlotNo = slotNo;
           Dictionary<int, PpmuChannelStatus> regStatusDictionary = new Dictionary<int, PpmuChannelStatus>();
         
            //通道处理
            for (int i = 0; i < this._ChannelRange.Max; i++)
            {
                PpmuChannelStatus regStatus = new PpmuChannelStatus();
                regStatus.Channel = i + 1;
                regStatus.DacValue = DEFAULT_DACVALUE;
                regStatus.SystemReg = "";
                regStatus.ModeRange = "";

                regStatusDictionary[regStatus.Channel] = regStatus;
            }

           this._PpmuRegStatusByChannelDictionary = regStatusDictionary;
        }

        /// <summary>
        /// Resets the existing records in place, without rebuilding the dictionary.
        /// </summary>
        public void Initialize()
        {
            foreach (var pinChannel in _PpmuRegStatusByChannelDictionary.Values)
            {
                pinChannel.DacValue = DEFAULT_DACVALUE;
                pinChannel.SystemReg = "";
                pinChannel.ModeRange = "";
            }
        }

        /// <summary>
        /// Same as Initialize.
        /// </summary>
        public void Reset()
        {
            this.Initialize();
        }

        /// <summary>
        /// 通过通用获取针通道数据
        /// </summary>
        /// <param name="channels"></param>
        /// <returns></returns>
        private List<PpmuChannelStatus> GetPpmuChannelStatusList(int[] channels)
        {
            List<PpmuChannelStatus> regStatuList = new List<PpmuChannelStatus>();
            foreach (var pinchannel in channels)
            {
                PpmuChannelStatus regStatus;
                // Channel numbers without a record are skipped, but they still count in
                // channelLength below, so their presence forces change bits.
                if (this._PpmuRegStatusByChannelDictionary.TryGetValue(pinchannel, out regStatus))
                {
                    regStatuList.Add(regStatus);
                }
            }

            return regStatuList;
        }

        /// <summary>
        /// 返回寄存器配置变化标记，配置未改变时返回4
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="modeRange"></param>
        /// <param name="dacValue"></param>
        /// <param name="isPpmuForceAll"></param>
        /// <param name="isHighPrecision"></param>
        /// <returns></returns>
        public byte GetPpmuRegFlag(int[] channels,string modeRange, double dacValue, bool isPpmuForceAll, bool isHighPrecision)
        {
            int status = DEFAULT_VALUE;
            int channelLength = 0;

            IEnumerable<PpmuChannelStatus> ppmuStausArr;
            // Force-all compares and updates every cached channel, using Max as the expected
            // count.
            if (isPpmuForceAll)
            {
                channelLength = this._ChannelRange.Max;
                ppmuStausArr = this._PpmuRegStatusByChannelDictionary.Values;
            }
            else
            {
                // Duplicate channels share one record. With [3,3] and a new value, the first pass
                // misses, updates the record, and the second pass matches, giving count 1 of 2, so
                // the bit is set.
                channelLength = channels.Length;
                ppmuStausArr = this.GetPpmuChannelStatusList(channels);
            }

           var systemReg = isHighPrecision ? HIGH_PRECISION : LOW_PRECISION;
            var sysCount = 0;
            var modeCount=0;
            var dacCount=0;
            // Each record is compared before it is overwritten, and it is updated even when the
            // call reports no change.
            foreach(var item in ppmuStausArr)
            {
                if(item.SystemReg== systemReg)
                {
                    sysCount++;
                }
                if (item.ModeRange == modeRange)
                {
                    modeCount++;
                }
                // Exact double equality, so 1.0 and 1.0000001 count as different DAC values.
                if (item.DacValue == dacValue)
                {
                    dacCount++;
                }

                // add data
                item.ModeRange = modeRange;
                item.SystemReg = systemReg;
                item.DacValue = dacValue;

            }
            // Bit 0 is the system register (precision), bit 1 the mode/range and bit 2 the DAC
            // value. Example: only the DAC differs on some channel, giving 0b100 = 4. Precision
            // and mode differ, giving 0b011 = 3.
            status = 0;
            if (sysCount != channelLength)  //不等于则可进行配置
            {
                status |= 1 << SYSTEMREG_OFFSET;
            }
            if (modeCount != channelLength)
            {
                status |= 1 << MODERANGE_OFFSET;
            }
            if (dacCount != channelLength)
            {
                status |= 1 << DAC_OFFSET;
            }

            // The status is at most 7, so the modulo leaves it unchanged.
            byte flag = (byte)(status % 256);
            // With nothing changed, or with an empty channel list when force-all is off, the
            // result is 4 rather than 0. This is the same value a DAC-only change produces.
            if (flag == DEFAULT_NOCHANGE_FLAG)
            {                     
                flag = DEFAULT_FLAG;
            }

            return flag;
        }
    }
}
