/*
 * Sets voltage-threshold (VT) levels for named pins. UpdateVT collects the TMUX relay ON commands,
 * then the voltage commands, then the resistance commands into one list and sends them in a single
 * Send call. Clone looks up a named VTInfo in the catalog and returns a copy. The VTInfo overload
 * forwards its voltage and resistance.
 */
using System.Collections.Generic;

using Ixvotor.Core.Communicate;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.VT;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Service.DcLevel;

namespace Ixvotor.Core.Primitives.Service
{
    public class VTService : IVT, IService<IVTCommandFactory, IVTHardware>
    {
        public IFlowRunnerContext Context { get; }

        public IVTCommandFactory CommandFactory { get; }

        public IVTHardware Hardware => CommandFactory.Hardware;

        public VTService(IFlowRunnerContext context, IVTCommandFactory commandFactory)
        {
            Context = context;
            CommandFactory = commandFactory;
        }

        public IVTBatch CreateBatch() => new VTBatch(this, Context.FlowCatalog.Validator);

        public void UpdateVT(string[] pinNames, double referenceVoltage, double load)
        {
            List<List<byte>> allCmds = new List<List<byte>>();

            // The resistance mode comes from the flow configuration rather than from the caller.
            var vtResistanceMode = Context.FlowConfiguration.VTResistanceMode;

            var tmuxCmds = CommandFactory.GetVTMolexTMUXCmds(Context, VTTMUXRelayMode.ON, pinNames);
            allCmds.AddRange(tmuxCmds);
            allCmds.AddRange(CommandFactory.GetVTVoltageCmdsByPinName(Context, referenceVoltage, pinNames));
            allCmds.AddRange(CommandFactory.GetVTResistanceCmdsByPinName(Context, vtResistanceMode, load, pinNames));

            // All three command groups go out together in the order they were added.
            Context.Communicator.Send(allCmds);
        }

        public VTInfo Clone(string vtName)
        {
            var vt = Context.FlowCatalog.GetByName<VTInfo>(vtName);
            // An unknown name throws KeyNotFoundException rather than returning null.
            if (vt == null)
                throw new KeyNotFoundException("Cannot find VT [" + vtName + "]");
            return vt.Clone();
        }

        public void UpdateVT(string[] pinNames, VTInfo vt)
        {
            // The VT's Voltage is used as the reference voltage and its Resistance as the load.
            UpdateVT(pinNames, (double)vt.Voltage, (double)vt.Resistance);
        }
    }
}
