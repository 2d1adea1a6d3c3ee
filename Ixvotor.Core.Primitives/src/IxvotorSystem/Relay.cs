/*
 * Builds relay commands through context.Relay.CommandFactory, flattens them to a byte array, sends
 * it over context.Communicator when tcpEnable is set and returns it either way. The overloads
 * differ only in how relays are selected: all channels by mode, separate PPMU and FPGA lists of
 * channel numbers or pin names, or one list with a target RelayState.
 */
using System;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Hardware;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Model.Enums;
using System.Linq;

namespace Ixvotor.Core.Primitives.IxvotorSystem
{
    [System.Obsolete]
    public static class Relay
    {
        /// <summary>
        /// Every channel is set according to mode in a single command.
        /// </summary>
        public static byte[] GetRelayCmdAllChannel(RelayMode mode, bool tcpEnable,IFlowRunnerContext context)
        {
            byte[] cmds = context.Relay.CommandFactory.GetRelayCmdByAll(mode).ToArray();
            if (tcpEnable)
            {
                context.Communicator.Send(cmds);
            }
            return cmds;
        }


        /// <summary>
        /// PPMU and FPGA channel numbers go to the factory as two separate arrays.
        /// </summary>
        public static byte[] GetRelayCmdByChannel(int[] ppmuChannelArray,int[] fpgaChannelArray, bool tcpEnable,IFlowRunnerContext context)
        {
            byte[] cmds = context.Relay.CommandFactory.GetRelayCmdByChannel(ppmuChannelArray, fpgaChannelArray).ToArray();
            if (tcpEnable)
            {
                context.Communicator.Send(cmds);
            }
            return cmds;
        }

        public static byte[] GetRelayCmdByPinName(string[] ppmuPinNameArray, string[] fpgaPinNameArray, bool tcpEnable, IFlowRunnerContext context)
        {
            byte[] cmds = context.Relay.CommandFactory.GetRelayCmdByPinName(ppmuPinNameArray, fpgaPinNameArray).ToArray();
            if (tcpEnable)
            {
                context.Communicator.Send(cmds);
            }
            return cmds;
        }

        /// <summary>
        /// Unlike the two-array overload, this one applies a single RelayState to all the named
        /// pins.
        /// </summary>
        public static byte[] GetRelayCmdByPinName(string[] pinNameArray, RelayState relayState, bool tcpEnable, IFlowRunnerContext context)
        {
            byte[] cmds = context.Relay.CommandFactory.GetRelayCmdByPinName(pinNameArray, relayState).ToArray();
            if (tcpEnable)
            {
                context.Communicator.Send(cmds);
            }
            return cmds;
        }

        public static byte[] GetRelayCmdByChannel(int[] channelArray, RelayState relayState, bool tcpEnable, IFlowRunnerContext context)
        {
            byte[] cmds = context.Relay.CommandFactory.GetRelayCmdByChannel(channelArray, relayState).ToArray();
            if (tcpEnable)
            {
                context.Communicator.Send(cmds);
            }
            return cmds;
        }
    }
}
