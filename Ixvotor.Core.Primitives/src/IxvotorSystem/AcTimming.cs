/*
 * Obsolete helpers that turn AC-timing requests into commands through the pattern's AC-timing
 * command factory and, when asked, send them through the context's communicator. GetAcTimmingCmd
 * builds DDS configuration commands for a period and returns them whether or not they were sent.
 * SetFPGAChanneStates checks its inputs and then sends each FPGA command in turn.
 */
using System;
using System.Collections.Generic;

using NLog;

using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Model.ACTiming;
using Ixvotor.Core.Model.Enums;

namespace Ixvotor.Core.Primitives.IxvotorSystem
{
    [Obsolete]

    public static class AcTimming
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static List<List<byte>> GetAcTimmingCmd(double period, bool tcpEnable,IFlowRunnerContext context)
        {
            var acTimmingCmds = context.Pattern.ACTiming.CommandFactory.GetDDSConfigCmd(period);
            if (tcpEnable)
            {
                context.Communicator.Send(acTimmingCmds);
            }

            return acTimmingCmds;
        }

        public static void InitializationFPGAChannel(IFlowRunnerContext context)
        {
            context.Pattern.ACTiming.CommandFactory.InitializeFPGAChannel();
        }

        public static void SetFPGAChanneStates(string acTimingName, List<ACTimingInfo> acTimings, IFlowRunnerContext context)
        {
            // A blank name or an empty timing list is rejected before any command is built. A null
            // list fails here on Count before the ArgumentException is created.
            if (string.IsNullOrWhiteSpace(acTimingName) || acTimings.Count == 0)
            {
                throw new ArgumentException(string.Format("ACTiming Name:{0},acArrayLength={1} ", acTimingName, acTimings.Count));
            }

            foreach (var cmd in context.Pattern.ACTiming.CommandFactory.GetFPGACmdsByFunctionName(acTimingName, acTimings))
            {
                context.Communicator.Send(cmd);
            }
        }
    }
}
