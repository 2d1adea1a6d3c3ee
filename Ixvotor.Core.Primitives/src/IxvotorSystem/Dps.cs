/*
 * Obsolete static entry points that let a test program drive DPS channels. Each force method
 * checks the requested mode and target, then resolves channel numbers from the slot, site numbers
 * or pin names. It asks context.DPS.CommandFactory for the command bytes and sends them through
 * context.Communicator only when tcpEnable is true. Force methods keep the first command list the
 * factory returns and hand it back as a byte array, so callers still get the bytes when sending is
 * off. Clamp and gang setters build their commands the same way; some send only under tcpEnable,
 * and others always send.
 */
using System;
using System.Linq;

using NLog;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Dps;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;

namespace Ixvotor.Core.Primitives.IxvotorSystem
{
    [Obsolete]
    public static class Dps
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// DPS管脚操作方法,对外提供测试程序调用该方法
        /// </summary>
        /// <param name="channelArry">需要操作的DPS通道数组</param>
        /// <param name="mode">DPS运行模式</param>
        /// <param name="force">电压/电流值</param>
        /// <param name="range">量程</param>
        /// <param name="offset">加载偏移值标志</param>
        /// <param name="repeatCount">电压/电流重复输出次数</param>
        /// <param name="delayNanoSec">每次重复之间的延时</param>
        /// <param name="repeatOffset">偏移大小</param>
        private static byte[] DpsChannelForce(int[] channelArry, DpsMode mode, double force, DpsIRange range,bool tcpEnable, IFlowRunnerContext context, bool offset = false, int repeatCount = 1, int delayNanoSec = 96, int repeatOffset = 0)
        {
            // The non-high-precision path fixes the voltage range at VRange.V2, which is the value
            // the high-precision methods refuse.
            var dpsForceCmds = context.DPS.CommandFactory.GetForceCmdByChannel(channelArry, mode, force, range, VRange.V2, offset, repeatCount, delayNanoSec, repeatOffset);
            // Only the first command list from the factory is sent and returned.
            var forceCmd = dpsForceCmds[0].ToArray();
            if (tcpEnable)
            {
                context.Communicator.Send(forceCmd);
            }
            return forceCmd;
        }

        /// <summary>
        /// 设置所有管脚
        /// </summary>
        public static byte[] GetDpsAllForceCmd(DpsMode mode, double force, DpsIRange range,bool tcpEnable,  IFlowRunnerContext context, bool offset = false, int repeatCount = 1, int delayNanoSec = 96, int repeatOffset = 0)
        {
            // Only DPS_I, DPS_V and DPS_VI are accepted for the all-channel force. Any other mode
            // raises code _30003, with slot, mode, force and range as message arguments.
            if (mode != DpsMode.DPS_I && mode != DpsMode.DPS_V && mode != DpsMode.DPS_VI)
            {
                throw new IxvotorException(Level.Level2, Module.TestingProgram, "_30003", null, context.SlotNo, mode.ToString(), force.ToString(), range.ToString());
            }
            var dpsForceCmds = context.DPS.CommandFactory.GetForceCmdByAll(mode, force, range, VRange.V2, offset, repeatCount, delayNanoSec, repeatOffset);
            var forceCmd = dpsForceCmds[0].ToArray();
            if (tcpEnable)
            {
                context.Communicator.Send(forceCmd);
            }
            return forceCmd;
        }

        /// <summary>
        /// 按电流合并压入 不支持高精度
        /// </summary>
        /// <param name="channelArry"></param>
        /// <param name="mode"></param>
        /// <param name="force"></param>
        /// <param name="range"></param>
        /// <param name="offset"></param>
        /// <param name="repeatCount"></param>
        /// <param name="delayNanoSec"></param>
        /// <param name="repeatOffset"></param>
        public static byte[] GetDpsChannelForceCmd(int[] channelArry, DpsMode mode, double force, DpsIRange range, bool tcpEnable, IFlowRunnerContext context, bool offset = false, int repeatCount = 1, int delayNanoSec = 96, int repeatOffset = 0)
        {
            // Requested channels are first passed through GetDpsSlotChannel with context.SlotNo. A
            // null or empty result raises _30007 before the mode is checked.
            channelArry = Utils.CodeChannelHandle.GetDpsSlotChannel(channelArry, context.SlotNo);
            if (channelArry == null || channelArry.Length == 0)
            {
                throw new IxvotorException(Level.Level2, Module.TestingProgram, "_30007", null, context.SlotNo, mode.ToString(), force.ToString(), range.ToString());//08-挡板编号 01：mod编号 02：运行模式,03:0.000 04:量程,填写的信息应正确
            }
            // This per-channel path throws _30003 for DPS_I, DPS_V and DPS_VI, the same modes
            // GetDpsAllForceCmd requires, so only the other modes reach the factory here.
            if (mode == DpsMode.DPS_I || mode == DpsMode.DPS_V || mode == DpsMode.DPS_VI)
            {
                throw new IxvotorException(Level.Level2, Module.TestingProgram, "_30003", null, context.SlotNo, mode.ToString(), force.ToString(), range.ToString());
            }
            var dpsForceCmds = context.DPS.CommandFactory.GetForceCmdByChannel(channelArry, mode, force, range, VRange.V2, offset, repeatCount, delayNanoSec, repeatOffset);
            var forceCmd = dpsForceCmds[0].ToArray();
            if (tcpEnable)
            {
                context.Communicator.Send(forceCmd);
            }
            return forceCmd;
        }

        /// <summary>
        /// 按引脚合并电流压入 不支持高精度
        /// </summary>
        /// <param name="siteArray"></param>
        /// <param name="mode"></param>
        /// <param name="force"></param>
        /// <param name="range"></param>
        /// <param name="offset"></param>
        /// <param name="repeatCount"></param>
        /// <param name="delayNanoSec"></param>
        /// <param name="repeatOffset"></param>
        public static byte[] GetDpsSiteForceCmd(int[] siteArray, DpsMode mode, double force, DpsIRange range, bool tcpEnable, IFlowRunnerContext context, bool offset = false, int repeatCount = 1, int delayNanoSec = 96, int repeatOffset = 0)
        {
            // Same mode rule as the per-channel method, reported as _30004 instead.
            if (mode == DpsMode.DPS_I || mode == DpsMode.DPS_V || mode == DpsMode.DPS_VI)
            {
                throw new IxvotorException(Level.Level2, Module.TestingProgram, "_30004", null, context.SlotNo, mode.ToString(), force.ToString(), range.ToString());
            }

            // Collects the number of every DPS channel whose SiteNo appears in siteArray. Example:
            // siteArray {1,2}, with channels 3 and 4 on site 1 and channel 7 on site 2, gives
            // {3,4,7}. The order follows the channel map, not siteArray.
            var siteChannels = context.ChannelMapProvider.GetChannelInfos(AllSignalType.Dps, false).Where(t => siteArray.Contains(t.SiteNo)).Select(t => t.No).ToArray();
            if (siteChannels == null || siteChannels.Length == 0)
            {
                // An empty match raises _30007 rather than building a command with no channels.
                throw new IxvotorException(Level.Level2, Module.TestingProgram, "_30007", null, context.SlotNo, mode.ToString(), force.ToString(), range.ToString());//08-挡板编号 01：mod编号 02：运行模式,03:0.000 04:量程,填写的信息应正确
            }
            // Unlike GetDpsChannelForceCmd, this path applies no slot mapping; the channel numbers
            // go straight to the factory with V2.
            return DpsChannelForce(siteChannels, mode, force, range, tcpEnable, context, offset, repeatCount, delayNanoSec, repeatOffset);
        }

        /// <summary>
        /// 通道名合并压入 不支持高精度
        /// </summary>
        /// <param name="pinNameArry"></param>
        /// <param name="mode"></param>
        /// <param name="force"></param>
        /// <param name="range"></param>
        /// <param name="offset"></param>
        /// <param name="repeatCount"></param>
        /// <param name="delayNanoSec"></param>
        /// <param name="repeatOffset"></param>
        public static byte[] GetDpsPinNameForceCmd(string[] pinNameArry, DpsMode mode, double force, DpsIRange range, bool tcpEnable, IFlowRunnerContext context, bool offset = false, int repeatCount = 1, int delayNanoSec = 96, int repeatOffset = 0)
        {
            if (mode == DpsMode.DPS_I || mode == DpsMode.DPS_V || mode == DpsMode.DPS_VI)
            {
                throw new IxvotorException(Level.Level2, Module.TestingProgram, "_30004", null, context.SlotNo, mode.ToString(), force.ToString(), range.ToString());
            }
            // Pin names are turned into channel numbers through the channel map; an empty result
            // raises _30007 below.
            var arry = context.ChannelMapProvider.GetChannelInfos(pinNameArry, false).Select(t => t.No).ToArray();
            if (arry == null || arry.Length == 0)
            {
                throw new IxvotorException(Level.Level2, Module.TestingProgram, "_30007", null, context.SlotNo, mode.ToString(), force.ToString(), range.ToString());
            }
            return DpsChannelForce(arry, mode, force, range, tcpEnable, context, offset, repeatCount, delayNanoSec, repeatOffset);
        }

        /// <summary>
        /// 读取DPS温度
        /// </summary>
        /// <returns></returns>
        public static double[] ReadDpsTemp(bool tcpEnable, IFlowRunnerContext context)
        {
            // With tcpEnable false no hardware read takes place and a zero-length array is
            // returned, so callers must cope with an empty result.
            if (tcpEnable)
            {
                return context.DPS.ReadTemperature();
            }
            return new double[0];
        }

        /// <summary>
        /// 设置DPS钳位值
        /// </summary>
        /// <param name="dpsClampMode"></param>
        /// <param name="clampValue"></param>
        public static System.Collections.Generic.List<System.Collections.Generic.List<byte>> SettingDpsClampValue(DpsClampMode dpsClampMode, double clampValue, bool tcpEnable, IFlowRunnerContext context)
        {
            // Returns every clamp command list built for the mode and value. When tcpEnable is
            // true the whole batch is sent in one Send call.
            var clampCmds = context.DPS.CommandFactory.GetDpsClampCmds(dpsClampMode, clampValue);
            if (tcpEnable)
            {
                context.Communicator.Send(clampCmds);
            }
            return clampCmds;
        }
        /// <summary>
        /// Same commands as SettingDpsClampValue, but nothing is returned, and sending is on by
        /// default because tcpEnable defaults to true.
        /// </summary>
        public static void SetDPSClamp_1A(DpsClampMode dpsClampMode, double clampValue, IFlowRunnerContext context, bool tcpEnable = true)
        {
            var clampCmds = context.DPS.CommandFactory.GetDpsClampCmds(dpsClampMode, clampValue);
            if (tcpEnable)
            {
                context.Communicator.Send(clampCmds);
            }
        }
        /// <summary>
        /// 设置所有管脚 高精度测试
        /// </summary>
        public static byte[] GetDpsAllForceHighPrecisionCmd(DpsMode mode, double force, DpsIRange range, VRange voltageRange, bool tcpEnable, IFlowRunnerContext context, bool offset = false, int repeatCount = 1, int delayNanoSec = 96, int repeatOffset = 0)
        {
            // High-precision all-channel force accepts only DPS_I or DPS_VI, together with a
            // voltage range other than V2. For example, DPS_V, or DPS_I with V2, raises _30005.
            if ((mode != DpsMode.DPS_I && mode != DpsMode.DPS_VI) || voltageRange == VRange.V2)
            {
                throw new IxvotorException(Level.Level2, Module.TestingProgram, "_30005", null, context.SlotNo, mode.ToString(), force.ToString(), range.ToString());
            }
            var dpsForceCmds = context.DPS.CommandFactory.GetForceCmdByAll(mode, force, range, voltageRange, offset, repeatCount, delayNanoSec, repeatOffset);
            var forceCmd = dpsForceCmds[0].ToArray();
            if (tcpEnable)
            {
                context.Communicator.Send(forceCmd);
            }
            return forceCmd;
        }

        /// <summary>
        /// 按引脚合并电流压入 高精度测试
        /// </summary>
        /// <param name="pinNameArry"></param>
        /// <param name="mode"></param>
        /// <param name="force"></param>
        /// <param name="range"></param>
        /// <param name="voltageRange"></param>
        /// <param name="offset"></param>
        /// <param name="repeatCount"></param>
        /// <param name="delayNanoSec"></param>
        /// <param name="repeatOffset"></param>
        public static byte[] GetDpsPinNameForceHighPrecisionCmd(string[] pinNameArry, DpsMode mode, double force, DpsIRange range, VRange voltageRange, bool tcpEnable, IFlowRunnerContext context, bool offset = false, int repeatCount = 1, int delayNanoSec = 96, int repeatOffset = 0)
        {
            // The high-precision pin-name path has its own mode set: DPS_VI_MERGE, DPS_V_MERGE or
            // DPS_VA only, again with a non-V2 voltage range; anything else raises _30006.
            if ((mode != DpsMode.DPS_VI_MERGE && mode != DpsMode.DPS_V_MERGE && mode != DpsMode.DPS_VA) || voltageRange == VRange.V2)
            {
                throw new IxvotorException(Level.Level2, Module.TestingProgram, "_30006", null, context.SlotNo, mode.ToString(), force.ToString(), range.ToString());
            }
            var arry = context.ChannelMapProvider.GetChannelInfos(pinNameArry, false).Select(t => t.No).ToArray();
            if (arry == null || arry.Length == 0)
            {
                throw new IxvotorException(Level.Level2, Module.TestingProgram, "_30007", null, context.SlotNo, mode.ToString(), force.ToString(), range.ToString());
            }
            // The caller's voltageRange is passed through here instead of the fixed V2 used by the
            // plain pin-name method.
            var dpsForceCmds = context.DPS.CommandFactory.GetForceCmdByChannel(arry, mode, force, range, voltageRange, offset, repeatCount, delayNanoSec, repeatOffset);
            var forceCmd = dpsForceCmds[0].ToArray();
            if (tcpEnable)
            {
                context.Communicator.Send(forceCmd);
            }
            return forceCmd;
        }

        /// <summary>
        /// 设置DPS钳位值
        /// </summary>
        /// <param name="clampValue"></param>
        public static byte[] SetDPSClamp(double clampValue, IFlowRunnerContext context)
        {
            // Builds a single clamp command and always sends it; this method has no tcpEnable
            // switch.
            var clampCmd = context.DPS.CommandFactory.GetDpsClampCmd(clampValue).ToArray();
            context.Communicator.Send(clampCmd);
            return clampCmd;
        }

        /// <summary>
        /// 设置DPS钳位值和Gang模式
        /// </summary>
        /// <param name="dpsGangInfos"></param>
        public static byte[] SetDPSGang(System.Collections.Generic.List<DPSGangInfo> dpsGangInfos, IFlowRunnerContext context)
        {
            // One command is built for the whole gang-info list and always sent before its bytes
            // are returned.
            var clampCmd = context.DPS.CommandFactory.GetDpsGangCmd(dpsGangInfos).ToArray();
            context.Communicator.Send(clampCmd);
            return clampCmd;
        }
    }
}
