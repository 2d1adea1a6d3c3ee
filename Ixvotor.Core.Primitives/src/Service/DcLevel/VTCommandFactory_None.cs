/*
 * Implements every VT command method as a no-op: each returns a new empty list, makes no hardware
 * call and leaves channel status unchanged. Callers can use it like any other VTCommandFactoryBase
 * and simply get nothing to send.
 */
using System.Collections.Generic;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.VT;

namespace Ixvotor.Core.Primitives.Service.DcLevel
{
    public class VTCommandFactory_None : VTCommandFactoryBase
    {

        public VTCommandFactory_None(IVTHardware hardware)
            : base(hardware)
        {
        }


        /// <summary>
        /// The channel mode, relay mode and channel list are ignored; a fresh list is returned, so
        /// callers may add to it without affecting other calls.
        /// </summary>
        public override List<List<byte>> GetVTMolexTMUXCmds(IFlowRunnerContext context, VTChannelMode channelMode, VTTMUXRelayMode tmuxRelayMode, int[] channels)
        {
            return new List<List<byte>>();
        }

        public override List<List<byte>> GetVTMolexTMUXCmds(IFlowRunnerContext context, VTTMUXRelayMode tmuxRelayMode, string[] pinNames)
        {
            return new List<List<byte>>();
        }

        /// <summary>
        /// No status is recorded here, unlike the 88D_A version, so the stored VT resistance keeps
        /// its earlier value.
        /// </summary>
        public override List<List<byte>> GetVTResistanceCmdsByAll(IFlowRunnerContext context, VTResistanceMode mode, double resistance)
        {
            return new List<List<byte>>();
        }

        public override List<List<byte>> GetVTResistanceCmdsByChannel(IFlowRunnerContext context, VTResistanceMode mode, int[] channels, double resistance)
        {
            return new List<List<byte>>();
        }

        public override List<List<byte>> GetVTResistanceCmdsByPinName(IFlowRunnerContext context, VTResistanceMode mode, double resistance, string[] pinNames)
        {
            return new List<List<byte>>();
        }

        /// <summary>
        /// The stored VT voltage is likewise left untouched, so a later factory comparing status
        /// sees the old values.
        /// </summary>
        public override List<List<byte>> GetVTVoltageCmdsAll(IFlowRunnerContext context, double voltage)
        {
            return new List<List<byte>>();
        }

        public override List<List<byte>> GetVTVoltageCmdsByChannel(IFlowRunnerContext context, double voltage, int[] channels)
        {
            return new List<List<byte>>();
        }

        public override List<List<byte>> GetVTVoltageCmdsByPinName(IFlowRunnerContext context, double voltage, string[] pinNames)
        {
            return new List<List<byte>>();
        }

    }
}
