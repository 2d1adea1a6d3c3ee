/*
 * Exposes the DPS command factory by passing the flow context and DPS hardware straight to
 * DpsCommandFactoryBase, adding no behavior of its own.
 */
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;

namespace Ixvotor.Core.Primitives.Service.Dps
{
    public class DpsCommandFactory : DpsCommandFactoryBase
    {
        public DpsCommandFactory(IFlowRunnerContext context, IDpsHardware hardware)
            :base(context, hardware)
        {

        }
    }

}
