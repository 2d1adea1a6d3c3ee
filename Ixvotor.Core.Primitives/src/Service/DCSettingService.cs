/*
 * Sends the force-offset commands from the command factory, one Send per item. The context is
 * taken from the factory rather than stored separately.
 */
using NLog;
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Globalization;
using Ixvotor.Core.Hardware.Implementation;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service
{
    public sealed class DCSettingService : IDCSetting
    {
        public IFlowRunnerContext Context => CommandFactory.Context;
        public IDCSettingCommandFactory CommandFactory { get; }
        

        public DCSettingService(IDCSettingCommandFactory commandFactory) 
        {
            CommandFactory = commandFactory;
        }

        public void SetForceOffset(bool isAddInitCmd = true) 
        {
            var cmds = CommandFactory.GetForceOffsetCmds(isAddInitCmd);
            // The items are sent separately and in the order the factory returned them.
            foreach (var item in cmds)
            {
                Context.Communicator.Send(item);
            }
            
        }
    }
}
