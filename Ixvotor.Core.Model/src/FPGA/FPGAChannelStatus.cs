/*
 * Turns AC timing settings into per-channel status records and marks each channel's timing context
 * as Changed or Keep against what was last seen for that channel. FPGAChannelStatusHandle.Result
 * maps the timing's signal names to channel numbers through the flow catalog, and MakeStatus
 * compares the nine timing values, as text, with the copies kept in _lastData. Result then demotes
 * earlier Changed entries to Keep and writes new FPGAChannelStatus objects into LastResult at
 * index channel number minus one. Edge times are snapped by NumberTypeHelper to a grid of 33
 * points, 0 to 1 in steps of 1/32, and stored as step indexes. LastResult and _lastData live
 * across calls, so one handle must be reused for changes to be detected.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.Flow;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model.FPGA
{
    public class FPGAChannelStatus
    {
        public FPGAChannelStatus()
        {

        }

        /// <summary>
        /// Each edge time is cast to float and snapped to a step index with GetNumberType, which
        /// rounds down when the nearest grid point lies above the value; only the index is kept.
        /// Site0 and ConText are not set here, and Result fills them in.
        /// </summary>
        public FPGAChannelStatus(ACTimingInfo ac)
        {
            this.Period = (double)ac.Period;
            this.Fmt = ac.Format;
            this.Driver_On = NumberTypeHelper.GetNumberType((float)ac.DriveOn).Item1;
            this.Driver_Return = NumberTypeHelper.GetNumberType((float)ac.DriveReturn).Item1;
            this.Driver_Data = NumberTypeHelper.GetNumberType((float)ac.DriveData).Item1;
            this.Driver_Off = NumberTypeHelper.GetNumberType((float)ac.DriveOff).Item1;
            this.Open = NumberTypeHelper.GetNumberType((float)ac.Open).Item1;
            this.Close = NumberTypeHelper.GetNumberType((float)ac.Close).Item1;
            this.Compare_Mode = ac.EdgeMode;
        }
        public double Period { get; set; }

        /// <summary>
        /// Result stores the channel number taken from the flow catalog here.
        /// </summary>
        public int Site0 { get; set; }


        public FmtMode Fmt { get; set; }

        public NumberType Driver_On { get; set; }

        public NumberType Driver_Data { get; set; }

        public NumberType Driver_Return { get; set; }

        public NumberType Driver_Off { get; set; }

        public CompareMode Compare_Mode { get; set; }

        public NumberType Open { get; set; }

        public NumberType Close { get; set; }

        /// <summary>
        /// Changed means at least one of the nine timing values differed, or was seen for the first
        /// time, in the latest Result call that touched this channel.
        /// </summary>
        public ConTextStatus ConText { get; set; }

    }
    /// <summary>
    /// FPGA通道状态数据模型
    /// </summary>
    [DocBrowsable(DocBrowsableState.Never)]
    public class FPGAChannelStatusHandle
    {
        /// <summary>
        /// Only the first ChannelCount slots of LastResult get placeholders and have Changed
        /// demoted to Keep. Higher slots stay null unless a channel number maps to them.
        /// </summary>
        public int ChannelCount { get; set; } = 128;

        /// <summary>
        /// Indexed by channel number minus one, so channel numbers must lie in 1..256. Result hands
        /// this same array back to the caller each time.
        /// </summary>
        public FPGAChannelStatus[] LastResult = new FPGAChannelStatus[256];

        /// <summary>
        /// 用于判断与上一次指状态是否存在变化
        /// </summary>
        private ConcurrentDictionary<int, Dictionary<int, string>> _lastData = new ConcurrentDictionary<int, Dictionary<int, string>>();


        /// <summary>
        /// Marks each channel in channelNos as Changed if any field differs from last time, or is seen for
        /// the first time.
        /// </summary>
        private ConTextStatus[] MakeStatus(int[] channelNos, ACTimingInfo acTiming)
        {
            ConTextStatus[] status = new ConTextStatus[channelNos.Length];
            // The position in this array is the key in each channel's stored dictionary: 0 Period,
            // 1 Format, 2 DriveOn, 3 DriveData, 4 DriveReturn, 5 DriveOff, 6 EdgeMode, 7 Open, 8
            // Close. Reordering it makes every channel look changed once. Values are compared as
            // their ToString text.
            string[] conTexts = new string[]
            {
                acTiming.Period.EvaluatedValue.ToString(),
                acTiming.Format.ToString(),
                acTiming.DriveOn.EvaluatedValue.ToString(),
                acTiming.DriveData.EvaluatedValue.ToString(),
                acTiming.DriveReturn.EvaluatedValue.ToString(),
                acTiming.DriveOff.EvaluatedValue.ToString(),
                acTiming.EdgeMode.ToString(),
                acTiming.Open.EvaluatedValue.ToString(),
                acTiming.Close.EvaluatedValue.ToString()
            };

            for (int i = 0; i < channelNos.Length; i++)
            {
                int change = 0;
                int keep = 0;

                // The per-channel dictionary and its slot for field j are created on demand, with
                // an empty string meaning "not seen yet".
                for (int j = 0; j < conTexts.Length; j++)
                {
                    if (!_lastData.ContainsKey(channelNos[i]))
                    {
                        _lastData.TryAdd(channelNos[i], new Dictionary<int, string>());
                    }

                    if (!_lastData[channelNos[i]].ContainsKey(j))
                    {
                        _lastData[channelNos[i]].Add(j, "");
                    }

                    // A stored empty string means first sighting, so the field counts as changed.
                    // A value whose own text is empty is stored as empty and counts as changed on
                    // every call.
                    if (_lastData[channelNos[i]][j] != "")
                    {
                        if (_lastData[channelNos[i]][j] != conTexts[j])
                        {
                            change++;
                            _lastData[channelNos[i]][j] = conTexts[j];
                        }
                        else
                        {
                            keep++;
                        }
                    }
                    else
                    {
                        change++;
                        _lastData[channelNos[i]][j] = conTexts[j];
                    }
                }

                // Each of the nine fields adds to either change or keep. For example, if only Open
                // moved from 0.25 to 0.5, then change is 1 and keep is 8, giving Changed; if all
                // nine match, keep is 9, giving Keep.
                if (change > 0)
                {
                    status[i] = ConTextStatus.Changed;
                }
                else if (keep == conTexts.Length)
                {
                    status[i] = ConTextStatus.Keep;
                }
                else
                {
                    status[i] = ConTextStatus.Init;
                }

            }

            return status;
        }

        /// <summary>
        /// Returns the shared LastResult array, not a copy, so later calls overwrite what an
        /// earlier caller holds.
        /// </summary>
        public FPGAChannelStatus[] Result(ACTimingInfo acTiming, int slotNo, IFlowCatalog flowCatalog)
        {
            // With no signals, the previous array is returned untouched: nothing is demoted and
            // _lastData is not updated.
            if (acTiming.Signals.Count <= 0)
            {
                return LastResult;
            }

            var pin = acTiming.GetSignalNames();

            var channelNos = flowCatalog.GetChannelInfos(slotNo,pin ).Select(t => t.No).ToArray();

            // MakeStatus must run before LastResult is rewritten, because it both reads and
            // updates _lastData.
            var status = MakeStatus(channelNos, acTiming);

            // Null slots get an Init placeholder. Changed is turned into Keep so that after this
            // call only the channels written below can show Changed.
            for (int i = 0; i < ChannelCount; i++)
            {
                if (LastResult[i] == null)
                {
                    LastResult[i] = new FPGAChannelStatus { ConText = ConTextStatus.Init };
                }

                if ((LastResult[i].ConText).Equals(ConTextStatus.Changed))
                {
                    LastResult[i].ConText = ConTextStatus.Keep;
                }
            }
            for (int j = 0; j < channelNos.Length; j++)
            {
                // The whole slot is replaced with a fresh object built from acTiming, carrying
                // this call's status for the channel.
                LastResult[channelNos[j] - 1] = new FPGAChannelStatus(acTiming) { ConText = status[j], Site0 = channelNos[j] };
            }
            return LastResult;
        }
    }
    /// <summary>
    /// 数据类型的通道状态处理辅助类
    /// </summary>
    public static class NumberTypeHelper
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Grid of step values; index k holds k × 0.03125.
        /// </summary>
        static IList<double> s_32_frequency;
        static NumberTypeHelper()
        {
            var list = new List<double>(32);
            // The loop runs for step 0 through 32, giving 33 entries with the last equal to 1.0,
            // even though the initial capacity is 32.
            for (int step = 0; step <= 32; step++)
            {
                list.Add(0.03125 * step);
            }
            s_32_frequency = list;
        }

        /// <summary>
        /// 数据类型转换
        /// </summary>
        /// <returns>The number type.</returns>
        /// <param name="data">Data.</param>
        public static (NumberType type, double value) GetNumberType(float data)
        {
            // A linear search finds the nearest grid point. The strict comparison keeps the first
            // of two equally near points, so ties go to the lower one.
            var min = double.MaxValue;
            double num = 0;
            foreach (var item in s_32_frequency)
            {
                if (min > Math.Abs(item - data))
                {
                    min = Math.Abs(item - data);
                    num = item;
                }
            }

            // 根据num计算返回
            int n = s_32_frequency.IndexOf(num);
            // 如果data从fpga仪器目前步长得到的数据比预期数据小则 n =n-1
            if (num > data && n > 0)
            {
                n -= 1;
            }
            // The value part is the nearest grid point, not the point at the returned index; for
            // 0.11 the result is index 3 with 0.125.
            return ((NumberType)n , num);
        }

        /// <summary>
        /// Snaps up to the next grid step and converts that index back to a number. For example,
        /// 0.1 has nearest point 0.09375, which is below it, so the index becomes 4 and the result
        /// is 0.125.
        /// </summary>
        public static double GetStepValue(float value)
        {
            return EnumToDouble(GetNumberTypeUpStep(value).Item1);
        }




        /// <summary>
        /// 寻找大于度量值的步数
        /// </summary>
        /// <returns></returns>
        /// <param name="data"></param>
        private static (NumberType, double) GetNumberTypeUpStep(float data)
        {
            var min = double.MaxValue;
            double num = 0;
            foreach (var item in s_32_frequency)
            {
                if (min > Math.Abs(item - data))
                {
                    min = Math.Abs(item - data);
                    num = item;
                }
            }
            int n = s_32_frequency.IndexOf(num);

            // When the nearest point is below data it is moved one step up; at step 32 the
            // index is left as it is.
            if (num < data)
            {
                if (n < 32)
                {
                    n += 1;
                }
            }

            if (n >= 32)
            {
                n = 32;
            }

            // As in GetNumberType, the value returned is the nearest point, not the point of the
            // stepped index.
            return ((NumberType)n, num);
        }

        /// <summary>
        /// Each named step k maps to k/32, and NA maps to 1. Any value without a case logs a
        /// warning and yields 0.
        /// </summary>
        public static double EnumToDouble(NumberType num)
        {
            switch (num)
            {
                case NumberType.Zero:
                    return 0;
                case NumberType.One:
                    return 0.03125;
                case NumberType.Two:
                    return 0.0625;
                case NumberType.Three:
                    return 0.09375;
                case NumberType.Fore:
                    return 0.125;
                case NumberType.Five:
                    return 0.15625;
                case NumberType.Six:
                    return 0.1875;
                case NumberType.Seven:
                    return 0.21875;
                case NumberType.Eight:
                    return 0.25;
                case NumberType.NA:
                    return 1;
                case NumberType.Nine:
                    return 0.28125;
                case NumberType.Ten:
                    return 0.3125;
                case NumberType.Eleventh:
                    return 0.34375;
                case NumberType.Twelfth:
                    return 0.375;
                case NumberType.Thirteenth:
                    return 0.40625;
                case NumberType.Fourteenth:
                    return 0.4375;
                case NumberType.Fifteenth:
                    return 0.46875;
                case NumberType.Sixteenth:
                    return 0.5;
                case NumberType.Seventeenth:
                    return 0.53125;
                case NumberType.Eighteenth:
                    return 0.5625;
                case NumberType.Nineteenth:
                    return 0.59375;
                case NumberType.Twentieth:
                    return 0.625;
                case NumberType.Twentyfirst:
                    return 0.65625;
                case NumberType.Twentysecond:
                    return 0.6875;
                case NumberType.Twentythird:
                    return 0.71875;
                case NumberType.Twentyfourth:
                    return 0.75;
                case NumberType.Twentyfifth:
                    return 0.78125;
                case NumberType.Twentysixth:
                    return 0.8125;
                case NumberType.Twentyseventh:
                    return 0.84375;
                case NumberType.Twentyeighth:
                    return 0.875;
                case NumberType.Twentyninth:
                    return 0.90625;
                case NumberType.Thirtieth:
                    return 0.9375;
                case NumberType.Thirtyfirst:
                    return 0.96875;
                default:
                    logger.Warn("EnumToDouble return 0");
                    return 0;
            }
        }
    }
}
