/*
 * Builds PPMU force and clamp commands through context.PPMU.CommandFactory and, when tcpEnable is
 * set, sends them over context.Communicator before returning them. Channels can be selected three
 * ways: raw channel numbers, site numbers or pin names. Sites and pin names are resolved to
 * channel numbers through the channel map provider, and all three feed one of two private helpers.
 * The standard calls always request VRange.V2, while the high-precision calls reject V2 and always
 * request VRange.V1, whatever other range was passed. Temperature reading touches hardware only
 * when tcpEnable is set.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Ppmu;

namespace Ixvotor.Core.Primitives.IxvotorSystem
{
    [Obsolete]
    public static class Ppmu
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #region 数字通道电源命令

        private static List<List<byte>> PpmuChannelForce(int[] channels, PpmuMode mode, double force, PpmuIRange range, bool tcpEnable, IFlowRunnerContext context, bool offset = false, int repeatCount = 1, int delayNanoSec = 96, int repeatOffset = 0)
        {
            // The voltage range is fixed to V2 here; repeatCount, delayNanoSec and repeatOffset
            // pass to the factory unchanged.
            List<List<byte>> cmds = context.PPMU.CommandFactory.GetForceCmdsByChannel(channels, mode, force, range, VRange.V2, offset, repeatCount, delayNanoSec, repeatOffset);
            if (tcpEnable)
            {
                context.Communicator.Send(cmds);
            }
            return cmds;
        }

        /// <summary>
        /// 获取Ppmu的强制值命令，高精度
        /// </summary>
        /// <param name="channels"></param>
        /// <param name="mode"></param>
        /// <param name="force"></param>
        /// <param name="range"></param>
        /// <param name="voltageRange">PPMU电压量程</param>
        /// <param name="tcpEnable"></param>
        /// <param name="context">上下文</param>
        /// <param name="offset">电流偏移</param>
        /// <param name="repeatCount">重复量</param>
        /// <param name="delayNanoSec">间隔ns</param>
        /// <param name="repeatOffset">偏移</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        private static List<List<byte>> PpmuChannelForceHighPrecision(int[] channels, PpmuMode mode, double force, PpmuIRange range, VRange voltageRange, bool tcpEnable, IFlowRunnerContext context, bool offset = false, int repeatCount = 1, int delayNanoSec = 96, int repeatOffset = 0)
        {
            // V2 is refused, yet any other value is replaced by V1 below, so the parameter acts
            // only as a guard.
            if (voltageRange == VRange.V2)
            {
                throw new ArgumentException($"Invalid VRange: {voltageRange}");
            }

            List<List<byte>> cmds = context.PPMU.CommandFactory.GetForceCmdsByChannel(channels, mode, force, range, VRange.V1, offset, repeatCount, delayNanoSec, repeatOffset);
            if (tcpEnable)
            {
                context.Communicator.Send(cmds);
            }

            return cmds;
        }

        /// <summary>
        /// 获取设置Ppmu命令，用于设置所有通通
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="force"></param>
        /// <param name="range"></param>
        /// <param name="tcpEnable"></param>
        /// <param name="context"></param>
        /// <param name="offset">电流偏移</param>
        public static byte[] GetPpmuAllForceCmd(PpmuMode mode, double force, PpmuIRange range, bool tcpEnable, IFlowRunnerContext context, bool offset = false)
        {
            // All-channel variant: the factory returns a single byte list, which is flattened to
            // an array for the caller.
            List<byte> cmds = context.PPMU.CommandFactory.GetForceCmdByAll(mode, force, range, VRange.V2, offset);
            if (tcpEnable)
            {
                context.Communicator.Send(cmds);
            }
            return cmds.ToArray();
        }

        /// <summary>
        /// Channel numbers are passed through unchanged.
        /// </summary>
        public static List<List<byte>> GetPpmuChannelForceCmd(int[] channelArry, PpmuMode mode, double force, PpmuIRange range, bool tcpEnable, IFlowRunnerContext context, bool offset = false, int repeatCount = 1, int delayNanoSec = 96, int repeatOffset = 0)
        {
            return PpmuChannelForce(channelArry, mode, force, range, tcpEnable, context, offset, repeatCount, delayNanoSec, repeatOffset);
        }

        public static List<List<byte>> GetPpmuSiteForceCmd(int[] siteArry, PpmuMode mode, double force, PpmuIRange range, bool tcpEnable, IFlowRunnerContext context, bool offset = false, int repeatCount = 1, int delayNanoSec = 96, int repeatOffset = 0)
        {
            // Takes the SIGNAL channels whose SiteNo is in siteArry and forwards their channel
            // numbers; a site with no such channels adds nothing.
            return PpmuChannelForce(context.ChannelMapProvider.GetChannelInfos(Model.ChannelMap.AllSignalType.SIGNAL)
               .Where(t => siteArry.Contains(t.SiteNo)).Select(t => t.No).ToArray()
               , mode, force, range, tcpEnable, context, offset, repeatCount, delayNanoSec, repeatOffset);

        }

        public static List<List<byte>> GetPpmuPinNameForceCmd(string[] pinName, PpmuMode mode, double force, PpmuIRange range, bool tcpEnable, IFlowRunnerContext context, bool offset = false, int repeatCount = 1, int delayNanoSec = 96, int repeatOffset = 0)
        {
            // Resolves pin names to channel numbers through the channel map before forcing.
            return PpmuChannelForce(context.ChannelMapProvider.GetChannelInfos(pinName).Select(t => t.No).ToArray(), mode, force, range, tcpEnable, context, offset, repeatCount, delayNanoSec, repeatOffset);
        }

        /// <summary>
        /// Without tcpEnable no read is made and an empty array is returned, so callers must not
        /// index into it.
        /// </summary>
        public static double[] ReadPpmuTemp(bool tcpEnable, IFlowRunnerContext context)
        {
            if (tcpEnable)
            {
                return context.PPMU.ReadTemperature();
            }
            return new double[] { };
        }

        /// <summary>
        /// 设置Ppmu电流箝位值
        /// </summary>
        /// <param name="ppmuClampMode"></param>
        /// <param name="clampValue"></param>
        /// <param name="tcpEnable"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static List<List<byte>> SettingPpmuClampValue(PpmuClampMode ppmuClampMode, double clampValue, bool tcpEnable, IFlowRunnerContext context)
        {
            // Clamp commands are built for the given mode and value and are sent the same way as
            // the force commands.
            List<List<byte>> cmds = context.PPMU.CommandFactory.GetClampCmds(ppmuClampMode, clampValue);
            if (tcpEnable)
            {
                context.Communicator.Send(cmds);
            }
            return cmds;
        }

        #endregion 数字通道电源命令

        #region 高精度PPMU命令

        /// <summary>
        /// 获取设置Ppmu命令，用于设置所有通通
        /// </summary>
        /// <param name="mode"></param>
        /// <param name="force"></param>
        /// <param name="range"></param>
        /// <param name="voltageRange">PPMU电压量程</param>
        /// <param name="tcpEnable"></param>
        /// <param name="context"></param>
        /// <param name="offset">电流偏移</param>
        public static byte[] GetPpmuAllForceHighPrecisionCmd(PpmuMode mode, double force, PpmuIRange range, VRange voltageRange, bool tcpEnable, IFlowRunnerContext context, bool offset = false)
        {
            // Same guard as the private high-precision helper: V2 is refused and V1 is always
            // used.
            if (voltageRange == VRange.V2)
            {
                throw new ArgumentException($"Invalid VRange: {voltageRange}");
            }

            byte[] cmds = context.PPMU.CommandFactory.GetForceCmdByAll(mode, force, range, VRange.V1, offset).ToArray();
            if (tcpEnable)
            {
                context.Communicator.Send(cmds);
            }

            return cmds;
        }

        /// <summary>
        /// Pin-name entry point for the high-precision path; the voltageRange check happens in the
        /// helper.
        /// </summary>
        public static List<List<byte>> GetPpmuPinNameForceHighPrecisionCmd(string[] pinName, PpmuMode mode, double force, PpmuIRange range, VRange voltageRange, bool tcpEnable, IFlowRunnerContext context, bool offset = false, int repeatCount = 1, int delayNanoSec = 96, int repeatOffset = 0)
        {
            return PpmuChannelForceHighPrecision(context.ChannelMapProvider.GetChannelInfos(pinName).Select(t => t.No).ToArray(), mode,
                 force, range, voltageRange, tcpEnable, context, offset, repeatCount, delayNanoSec, repeatOffset);
        }

        #endregion 高精度PPMU命令
    }
}
