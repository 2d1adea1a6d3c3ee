using System;

using NLog;

namespace Ixvotor.Core.Primitives.IxvotorSystem
{
    [Obsolete]
    public static class PatternStatus
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///检查pattern是否空闲
        /// </summary>
        public static void CheckPatternStatus(IFlowRunnerContext context)
        {
            // Both timing values are read but not passed to the status check.
            var totCheckBusyTimeout = context.FlowConfiguration.CheckBusyTimeout;
            var totCheckCrcDelayTime = context.FlowConfiguration.CheckCrcDelayTime;
            context.Pattern.CommandFactory.ExecutionCommand.CheckPatternStatus();
        }
    }
}
