/*
 * Builds byte commands for measurement reads and sends the OS or leakage mark command. The command
 * for a measure mode is chosen by the mode's numeric range, while the read command is assembled
 * byte by byte from a repeat count and an interval.
 */
using System;
using System.Collections.Generic;

using Ixvotor.Core.Hardware;
using Ixvotor.Core.Model.Measure;

namespace Ixvotor.Core.Primitives.Service.Measure
{
    public static class MeasureHandle
    {
        private const byte DPS_READ_CMD_HEAD = 0x32;
        private const byte PPMU_READ_CMD_HEAD = 0x31;
        public static byte[] GetMeasureCmd(MeasureMode measureMode)
        {
            // Modes 0 to 4 map to IoLeakage, 5 to 14 map to PpmuRead, and 15 to 27 map to DpsRead;
            // any other value throws.
            if (Convert.ToInt32(measureMode) >= 0 && Convert.ToInt32(measureMode) <= 4)
            {
                return DefaultCmd.IoLeakage;
            }
            else if (Convert.ToInt32(measureMode) >= 5 && Convert.ToInt32(measureMode) <= 14)
            {
                return DefaultCmd.PpmuRead;
            }
            else if (Convert.ToInt32(measureMode) >= 15 && Convert.ToInt32(measureMode) <= 27)
            {
                return DefaultCmd.DpsRead;
            }
            throw new InvalidOperationException("请选择 PpmuStting 回读OS值");
        }

        public static byte[] GetReadCmdByTimesAndintervalTime(int readTimes, int intervalTime, bool isDpsRead)
        {
            List<byte> ret = new List<byte>();
            byte mod = isDpsRead ? DPS_READ_CMD_HEAD : PPMU_READ_CMD_HEAD;
            ret.Add(0x0E);
            ret.Add(mod);
            // Only the low byte of readTimes is kept, so 300 becomes 44; intervalTime is split
            // into its high byte and then its low byte, so 1000 becomes 3 and 232.
            ret.Add((byte)(readTimes % 0x100));
            ret.Add((byte)(intervalTime / 0x100));
            ret.Add((byte)(intervalTime % 0x100));

            return ret.ToArray();
        }

        public static void MarkOSOrLeakageChannels(IFlowRunnerContext context, bool tcpEnable)
        {
            // With tcpEnable false, nothing is marked or sent.
            if (!tcpEnable)
            {
                return;
            }

            int[] siteChannels = context.Judger.GetFailNGSiteChannel(Model.ChannelMap.AllSignalType.None);

            bool stopOnFail = context.FlowConfiguration.StopOnFail;

            byte[] cmd = context.Relay.Hardware.GetOSOrLeakageMarkCmd(siteChannels, stopOnFail).ToArray();

            context.Communicator.Send(cmd);
        }
    }
}
