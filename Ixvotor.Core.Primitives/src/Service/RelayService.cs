/*
 * Switches relays by asking the command factory for the relay command, sending it through
 * Context.Communicator and returning the service itself. This allows chained calls such as
 * SwitchToPPMU(pins).SwitchToOpen(others). Mode switching covers all relays, while the pin methods
 * cover only the named pins, setting them to the Digital, PPMU or Open state.
 */
using System.Collections.Generic;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Primitives.Service.Relay;
using Ixvotor.Core.Communicate;

namespace Ixvotor.Core.Primitives.Service
{
    public sealed class RelayService : IRelay, IService<IRelayCommandFactory, IRelayHardware>
    {
        public IRelayCommandFactory CommandFactory { get; }

        public IFlowRunnerContext Context => CommandFactory.Context;

        public IRelayHardware Hardware => CommandFactory.Hardware;

        public RelayService(IRelayCommandFactory commandFactory)
        {
            this.CommandFactory = commandFactory;
        }

        public IRelay SwitchMode(RelayMode mode)
        {
            var cmds = CommandFactory.GetRelayCmdByAll(mode);
            Context.Communicator.Send(cmds);
            return this;
        }
        public IRelay SwitchToDigitalCard(string[] pinNames)
        {
            var cmd = CommandFactory.GetRelayCmdByPinName(pinNames, RelayState.Digital);
            Context.Communicator.Send(cmd);
            return this;
        }

        public IRelay SwitchToPPMU(string[] pinNames)
        {
            var cmd = CommandFactory.GetRelayCmdByPinName(pinNames, RelayState.PPMU);
            Context.Communicator.Send(cmd);
            return this;
        }

        public IRelay SwitchToOpen(string[] pinNames)
        {
            var cmd = CommandFactory.GetRelayCmdByPinName(pinNames, RelayState.Open);
            Context.Communicator.Send(cmd);
            return this;
        }

        public IRelayBatch CreateBatch()
        {
            // Each call returns a new RelayBatch given this service.
            return new RelayBatch(this);
        }

        public RelayInfo Clone(string relayName)
        {
            var info = Context.FlowCatalog.GetByName<RelayInfo>(relayName);
            // A relay name missing from the flow catalog raises KeyNotFoundException naming the
            // relay. The catalog entry itself is never returned, only the result of its Clone.
            if (info == null) throw new KeyNotFoundException($"Cannot find Relay [{relayName}]");
            return info.Clone();
        }
    }
}
