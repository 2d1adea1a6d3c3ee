/*
 * Converts raw readback bytes into physical values. Big-endian 16-bit ADC readings become voltage
 * or current relative to an init value, 12-byte channel records become frequencies, and DC results
 * are corrected by gain and offset or by IR drop. The frequency overloads share GetScale and
 * ByteToDouble. The DPS continuous readback splits a grouped packet and takes per-group init
 * values from the context's AllPinInitDataManager. Debug text is appended to the caller's
 * StringBuilder only when debug logging is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;

namespace Ixvotor.Core.Primitives.Utils
{
    /// <summary>
    /// 针对回读数据进行计算.
    /// </summary>
    public static class ReadBackDataCalculator
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private const int CGANNELDATALENGTH = 12;
        private const int DEFAULT_BYTE_COUNT = 4;
        private const int DEFAULT_DATA_START_INDEX = 2;

        /// <summary>
        /// 获取DC参考源时使用.
        /// </summary>
        public static double GetDCOffsetValue(double gain, double offset, double measureValue, StringBuilder sb)
        {
            // Linear correction; for example, gain 2, offset 0.1 and measured 1.5 give 3.1. The
            // StringBuilder is only touched when debug logging is on.
            var value = gain * measureValue + offset;
            if (logger.IsDebugEnabled)
            {
                sb.AppendLine($"Before DCOffset value={measureValue} Gain={gain} Offset={offset},After DCOffset value={value}");
            }

            return value;
        }

        /// <summary>
        /// 获取DC参考源时使用.
        /// </summary>
        public static double GetIROffsetValue(double current, double r, double measureValue, StringBuilder sb)
        {
            // Subtracts the drop current*r; for example, 3.3 with current 0.1 and r 2 gives 3.1.
            var value = measureValue - current * r;
            if (logger.IsDebugEnabled)
            {
                sb.AppendLine($"Before IROffset value={measureValue} I={current} IR={r},After IROffset value={value}");
            }

            return value;
        }

        /// <summary>
        /// 计算电压.电压档位为：-25~25V.
        /// </summary>
        public static double CalcVoltage(int high, int low, double initValue)
        {
            // Combines the two bytes big-endian; for example, high 128 and low 0 give 32768.
            return CalcVoltage(high * 256 + low, initValue);
        }

        public static double CalcVoltage(double adcValue, double initValue)
        {
            // Scales the offset-corrected count by 25/65535; for example, adc 32768 with init 0
            // gives about 12.5.
            return (adcValue - initValue) * 25d / 65535;
        }

        /// <summary>
        /// 计算电流.满量程时，档位为256mA.
        /// </summary>
        public static double CalcCurrent(double adcValue, double initValue, double resistance)
        {
            // For example, adc 65535, init 0 and resistance 10 give 5/20 = 0.25. A resistance of 0
            // produces infinity or NaN rather than an exception, because the arithmetic is in
            // double.
            return (adcValue - initValue) * 5d / 65535 / (2 * resistance);
        }

        /// <summary>
        /// 计算电流.满量程时，档位为256mA.
        /// </summary>
        public static double CalcCurrent(int high, int low, double initValue, double resistance)
        {
            return CalcCurrent(high * 256 + low, initValue, resistance);
        }

        public static double CalcCurrentGain(int high, int low, double initValue)
        {
            // Uses the same 25/65535 scale as CalcVoltage on the combined bytes, then divides the
            // result by 0.95.
            return ((high * 256 + low - initValue) * 25d / 65535 / 0.95);
        }

        /// <summary>
        /// 计算高精度电压.电压档位为：0~5V.
        /// </summary>
        public static double CalcHighPrecisionVoltage(int high, int low, double initValue)
        {
            return CalcHighPrecisionVoltage(high * 256 + low, initValue);
        }

        /// <summary>
        /// 计算电压.电压档位为：0~5V.
        /// </summary>
        public static double CalcHighPrecisionVoltage(double adcValue, double initValue)
        {
            // For example, adc 65535 with init 0 gives 5.
            return (adcValue - initValue) * 5d / 65535;
        }



        /// <summary>
        /// 计算初始值.
        /// </summary>
        public static double[] CalcInitValue(byte[] data)
        {
            try
            {
                var initValues = new List<double>();
                // Reads big-endian 16-bit pairs, so 4 bytes give 2 values.
                for (var i = 0; i < data.Length; i += 2)
                {
                    initValues.Add(data[i] * 256 + data[i + 1]);
                }

                return initValues.ToArray();
            }
            catch (Exception e)
            {
                // An odd length makes data[i + 1] go out of range, and a null array fails too.
                // Either case is logged and rethrown as a plain Exception whose message no longer
                // carries the original error.
                logger.Error(e, "data is error");
                throw new Exception("data is error!");
            }
        }

        /// <summary>
        /// 计算回读频率值.
        /// </summary>
        public static List<ChannelInfo> CalcReadBackFreqValue(List<byte> data, IEnumerable<ChannelInfo> channelArray, uint frequencyOffset, double t, FrequencyRange frequencyRange = FrequencyRange.Hz)
        {
            // The divisor is the offset times t; if either is zero the method throws instead of
            // dividing by zero.
            var a = (frequencyOffset) * t;
            var unit = frequencyRange.ToString();
            var scale = 1d;

            scale = GetScale(frequencyRange);
            if (a == 0)
            {
                throw new ArgumentException(string.Format("CalcReadBackFreqValue 参数不能为零，frequencyOffset={0}  t={1}", frequencyOffset, t));
            }

            var results = new List<ChannelInfo>();
            var currentIndex = 0;
            var currentChannel = 1;
            // Data is a run of 12-byte records, one per channel numbered from 1 by position, with
            // the value in the record's last 4 bytes. Channels absent from channelArray are
            // skipped, but the position still advances. A trailing partial record throws out of
            // range.
            while (currentIndex < data.Count)
            {
                var currentChannelInfo = channelArray.FirstOrDefault(x => x.No == currentChannel);
                if (currentChannelInfo != null)
                {
                    byte[] dataBuff = { data[currentIndex + CGANNELDATALENGTH - 4], data[currentIndex + CGANNELDATALENGTH - 3], data[currentIndex + CGANNELDATALENGTH - 2], data[currentIndex + CGANNELDATALENGTH - 1] };
                    // The matching ChannelInfo objects from channelArray are changed in place and
                    // returned. For example, raw 1000 in KHz with offset 100 and t 0.01 gives
                    // 1000*1000/1 = 1000000.
                    currentChannelInfo.SetResult(ByteToDouble(dataBuff) * scale / a);
                    currentChannelInfo.Unit = unit;
                    results.Add(currentChannelInfo);
                }
                currentIndex += CGANNELDATALENGTH;
                currentChannel++;
            }

            return results;
        }

        public static double[] CalcReadBackFreqValue(List<byte> data, int[] channelArry, int frequencyOffset, double t, FrequencyRange frequencyRange = FrequencyRange.Hz)
        {
            var a = (frequencyOffset) * t;
            var unit = frequencyRange.ToString();
            var scale = 1d;

            scale = GetScale(frequencyRange);
            if (a == 0)
            {
                throw new ArgumentException(string.Format("CalcReadBackFreqValue 参数不能为零，frequencyOffset={0}  t={1}", frequencyOffset, t));
            }

            var result = new List<double>();

            //排序
            Array.Sort(channelArry);

            var index = 0;
            for (var i = 0; i < data.Count;)
            {
                for (var j = 0; j < channelArry.Length; j++)
                {
                    // A channel number listed twice in channelArry adds the same record's value
                    // twice.
                    if (channelArry[j] == (index + 1))
                    {
                        byte[] buffer = { data[i + CGANNELDATALENGTH - 4], data[i + CGANNELDATALENGTH - 3], data[i + CGANNELDATALENGTH - 2], data[i + CGANNELDATALENGTH - 1] };
                        result.Add(ByteToDouble(buffer) * scale / a);
                    }
                }
                i += CGANNELDATALENGTH;
                index++;
            }
            return result.ToArray();
        }

        public static double[] CalcReadBackFreqValue(List<byte> data, int frequencyOffset, double t, FrequencyRange frequencyRange = FrequencyRange.Hz)
        {
            var a = (frequencyOffset) * t;
            var unit = frequencyRange.ToString();
            var scale = 1d;

            scale = GetScale(frequencyRange);
            if (a == 0)
            {
                throw new ArgumentException(string.Format("CalcReadBackFreqValue 参数不能为零，frequencyOffset={0}  t={1}", frequencyOffset, t));
            }

            var values = new List<double>();
            // Converts every 12-byte record with no channel filter, giving one value per record in
            // order.
            for (var i = 0; i < data.Count; i += CGANNELDATALENGTH)
            {
                byte[] dataBuff = { data[i + CGANNELDATALENGTH - 4], data[i + CGANNELDATALENGTH - 3], data[i + CGANNELDATALENGTH - 2], data[i + CGANNELDATALENGTH - 1] };
                values.Add(ByteToDouble(dataBuff) * scale / a);
            }

            return values.ToArray();
        }

        /// <summary>
        /// 比特流数组转32位double型.
        /// </summary>
        public static double ByteToDouble(byte[] data)
        {
            // Assembles a big-endian 32-bit int from the first four bytes. Because the top bit is
            // the sign, bytes FF FF FF FE give -2.
            var value = ((data[0] & 0xff) << 24) |
                ((data[1] & 0xff) << 16) |
                ((data[2] & 0xff) << 8) |
                (data[3] & 0xff);

            return value;
        }

        /// <summary>
        /// CalcContinuousReadBackValues.
        /// </summary>
        public static double[] CalcDPSContinuousReadBackValues(byte[] recvData, int resistance, IFlowRunnerContext context)
        {
            // recvData[0] is the group count. Each group is a start byte, a channel-count byte n,
            // then n*4 bytes. Only the last two bytes of every 4-byte block are used as the
            // current ADC high and low bytes.
            var initValues = context.AllPinInitDataManager.Get("DPSInitValue");
            //存储每个回读数据.
            var retData = new List<double>();
            //要处理的数据分组数.
            var itemData = new List<byte>[recvData[0]];
            // recvData[0] fixes the number of groups; if the packet holds more groups than that,
            // itemData[num] goes out of range.
            for (var i = 0; i < itemData.Length; i++)
            {
                itemData[i] = new List<byte>();
            }

            //拆分数据.
            var num = 0;
            // Copies each group's two header bytes and its count*4 data bytes, then jumps i to the
            // next group's header. For example, a count of 2 copies 2 + 8 bytes and moves i
            // forward by 10.
            for (var i = 1; i < recvData.Length;)
            {
                itemData[num].Add(recvData[i]);
                itemData[num].Add(recvData[i + 1]);

                //通道号.
                var channel = recvData[i + 1];

                //有初始值数组中，该通道的数量有多少.
                var dataLen = channel * 4;
                var start = DEFAULT_DATA_START_INDEX + i;
                for (var j = start; j < (dataLen + start); j++)
                {
                    itemData[num].Add(recvData[j]);
                }

                num++;
                i = dataLen + start;
            }

            for (var i = 0; i < itemData.Length; i++)
            {
                // The group's first byte is a 1-based index into the init values, so a value of 0
                // or one past their count throws.
                var startNum = itemData[i][0];
                var calcInitValue = initValues[startNum - 1];
                // Begins at 4, which skips the two header bytes and the first two bytes of the
                // first block.
                for (var j = DEFAULT_BYTE_COUNT; j < itemData[i].Count; j += DEFAULT_BYTE_COUNT)
                {
                    // Each block contributes one current value, and the values of all groups are
                    // appended in group order.
                    var curent = CalcCurrent(itemData[i][j], itemData[i][j + 1], calcInitValue, resistance);
                    retData.Add(curent);
                }
            }

            return retData.ToArray();
        }


        private static double GetScale(FrequencyRange frequencyRange)
        {
            var scale = 1d;
            // Multiplier applied to the raw count for the requested unit; any value not listed
            // falls back to 1, the same as Hz.
            switch (frequencyRange)
            {
                case FrequencyRange.MHz:
                    scale = 1000000;
                    break;
                case FrequencyRange.KHz:
                    scale = 1000;
                    break;
                case FrequencyRange.Hz:
                    scale = 1;
                    break;
                case FrequencyRange.mHz:
                    scale = 1d/1000d;
                    break;
                default:
                    scale = 1;
                    break;
            }

            return scale;
        }
    }
}
