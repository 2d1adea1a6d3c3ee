/*
 * Obsolete helper that gets error-memory clear commands from the pattern hardware for MAX_K7_COUNT
 * and sends them one at a time; only the hardware call differs from ClearAllError.
 */
using System;

using NLog;

namespace Ixvotor.Core.Primitives.IxvotorSystem
{
    [Obsolete]
    public static class ClearError
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static void ClearErrorMemory(IFlowRunnerContext context)
        {
            var k7Count = context.FlowConfiguration.MAX_K7_COUNT;
            foreach (var cmd in context.Pattern.Hardware.ClearErrorMemoryCMD(k7Count))
            {
                context.Communicator.Send(cmd);
            }
        }
    }
}
