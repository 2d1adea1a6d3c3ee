/*
 * Obsolete helper that gets clear-all error-memory commands from the pattern hardware, sized by
 * MAX_K7_COUNT, and sends each one in order through the communicator.
 */
using System;

using NLog;

namespace Ixvotor.Core.Primitives.IxvotorSystem
{
    [Obsolete]
    public static class ClearAllError
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static void ClearErrorMemory(IFlowRunnerContext context)
        {
            var k7Count = context.FlowConfiguration.MAX_K7_COUNT;
            foreach (var cmd in context.Pattern.Hardware.ClearErrorMemoryAllCMD(k7Count))
            {
                context.Communicator.Send(cmd);
            }
        }
    }
}
