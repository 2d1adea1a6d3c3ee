/*
 * Sets load board relays by channel number or by pin name. Each call builds the command through
 * the factory and sends it as one array over the factory's context.
 */
using System.Linq;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Model.LoadBoard;

namespace Ixvotor.Core.Primitives.Service
{
    public sealed class LoadBoardRelayService : ILoadBoardRelay
    {
        public ILoadBoardRelayCommandFactory CommandFactory { get; }
        /// <summary>
        /// The context is read from the command factory, so the service holds no context of its
        /// own.
        /// </summary>
        public IFlowRunnerContext _Context => CommandFactory.Context;

        public LoadBoardRelayService(ILoadBoardRelayCommandFactory commandFactory)
        {
            this.CommandFactory = commandFactory;
        }

        public void SetLoadBoard(LoadBoardRelayMode loadBoardRelayMode, int[] channels)
        {
            var cmd = CommandFactory.GetLoadBoardRelayCmd(loadBoardRelayMode, channels).ToArray();
            this._Context.Communicator.Send(cmd);
        }

        public void SetLoadBoard(UTRelayMode utRelayMode, string[] pinNames)
        {
            // The pin-name overload passes its arguments to the factory in the reverse order from
            // the channel overload.
            var cmd = CommandFactory.GetLoadBoardRelayCmd(pinNames, utRelayMode).ToArray();
            this._Context.Communicator.Send(cmd);
        }
    }
}
