/*
 * Obsolete helpers that switch DPS range relays. They ask the DPS command factory for relay
 * commands for a set of channels or pin names and a target relay state. The whole batch is then
 * sent through the communicator in one call.
 */
using System;

using NLog;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Dps;
using Ixvotor.Core.Model.Dps;

namespace Ixvotor.Core.Primitives.IxvotorSystem
{
    [Obsolete]
    public static class DpsRangeRelay
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 设置DPS继电器 按通道合并设置
        /// </summary>
        /// <param name="channels">通道集合</param>
        /// <param name="mode"></param>
        public static void SetDpsRangeRelayByChannels(int[] channels, DpsRelayState mode,  IFlowRunnerContext context)
        {
            // Only a null channel array is rejected, with _30008; an empty array goes to the
            // factory as is.
            if (channels == null)
            {
                throw new IxvotorException(Level.Level2, Module.TestingProgram, "_30008", null);
            }
            var allCmds = context.DPS.CommandFactory.GetDpsRelayCmdsByChannel(channels, mode);
            context.Communicator.Send(allCmds);
        }

        /// <summary>
        /// 设置DPS继电器 通过通道名合并继电器开闭
        /// </summary>
        /// <param name="signals"></param>
        /// <param name="mode"></param>
        public static void SetDpsRangeRelayBySignals(string[] signals, DpsRelayState mode, IFlowRunnerContext context)
        {
            var allCmds = context.DPS.CommandFactory.GetDpsRelayCmdsByPinNames(signals, mode);
            context.Communicator.Send(allCmds);
        }
    }
}
