/*
 * Resets hardware: SystemReset defers to context.System, and DigitalCardReset sends the K7 reset
 * commands one after another, adding U3 and U4 only when MAX_K7_COUNT is exactly 4.
 */
using System.Collections.Generic;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Hardware;

namespace Ixvotor.Core.Primitives.IxvotorSystem.Obsolete
{
    using System;

    [System.Obsolete]
    public static class Reset
    {
        public static void SystemReset(IFlowRunnerContext context)
        {
            context.System.Reset();
        }

        public static void DigitalCardReset(IFlowRunnerContext  context)
        {
            List<byte[]> cmds = new List<byte[]>();
            cmds.Add(DefaultCmd.Rst_K7_U1);
            cmds.Add(DefaultCmd.Rst_K7_U2);

            // Any count other than 4 sends only the U1 and U2 resets.
            if (context.FlowConfiguration.MAX_K7_COUNT==4)
            {
                cmds.Add(DefaultCmd.Rst_K7_U3);
                cmds.Add(DefaultCmd.Rst_K7_U4);
            }
            foreach (byte[] cmd in cmds)
            {
                context.Communicator.Send(cmd);
            }
        }
    }
}
