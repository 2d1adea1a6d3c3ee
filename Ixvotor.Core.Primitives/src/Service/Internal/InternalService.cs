/*
 * Turns pin-level requests into hardware commands and sends them: relay pins are switched to the
 * short state, and a pin on a site is forced through either the PPMU or the DPS command factory.
 * Each method resolves names through the shared flow runner context and passes the bytes to its
 * communicator, keeping no state between calls.
 */
using System.Collections.Generic;

using Ixvotor.Core.Communicate;

using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Ppmu;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Primitives.Service.Internal
{
    public sealed class InternalService : IInternal
    {
        private IFlowRunnerContext _context;
        public InternalService(IFlowRunnerContext context)
        {
            _context = context; 
        }
        /// <summary>
        /// Every listed pin gets the same RelayState.Short command, built as one buffer and sent in
        /// a single call.
        /// </summary>
        public void SwitchToShort(string[] pinNames)
        {
            List<byte> buffer = _context.Relay.CommandFactory.GetRelayCmdByPinName(pinNames, RelayState.Short);

            _context.Communicator.Send(buffer);
        }

        private const int DEFAULT_STEP_COUNT = 1;
        private const int DEFAULT_STEP_VALUE = 0;
        private const int DEFAULT_STEP_DELAY = 1920;

        /// <summary>
        /// Step count and delay arrive as doubles but are cast to int, so 2.9 steps becomes 2; the
        /// defaults ask for one step with a zero step value.
        /// </summary>
        public void Force(int siteNo, string pinName, double startValue, PpmuMode mode, PpmuIRange iRange, VRange vRange, double stepCount = DEFAULT_STEP_COUNT, double stepDelay = DEFAULT_STEP_DELAY, double stepValue = DEFAULT_STEP_VALUE)
        {
            ChannelInfo channelInfo = _context.ChannelMapProvider.GetChannelInfo(siteNo, pinName);

            // A pin not mapped on that site is skipped without error, and nothing is sent.
            if (channelInfo == null)
            {
                return;
            }

            List<List<byte>> cmds = _context.PPMU.CommandFactory.GetForceCmdsByChannel(new int[] { channelInfo.No }, mode, startValue, iRange, vRange, false, (int)stepCount, (int)stepDelay, stepValue);

            _context.Communicator.Send(cmds);
        }

        public void Force(int siteNo, string pinName, double startValue, DpsMode mode, DpsIRange range, VRange vRange, double stepCount = DEFAULT_STEP_COUNT, double stepDelay = DEFAULT_STEP_DELAY, double stepValue = DEFAULT_STEP_VALUE)
        {
            ChannelInfo channelInfo = _context.ChannelMapProvider.GetChannelInfo(siteNo, pinName);

            if (channelInfo == null)
            {
                return;
            }

            List<List<byte>> cmds = _context.DPS.CommandFactory.GetForceCmdByChannel(new int[] {channelInfo.No }, mode, startValue, range, vRange, false, (int)stepCount, (int)stepDelay, stepValue);

            _context.Communicator.Send(cmds);
        }
    }
}
