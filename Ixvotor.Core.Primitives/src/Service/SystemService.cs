/*
 * Provides system-level operations on the flow context reached through the command factory:
 * hardware reset, digital card reset, delays, slot synchronization and wafer information. The
 * constructor builds the DC setting, loadboard relay and site manager services on that same
 * context.
 */
using System.Collections.Generic;

using Ixvotor.Core.Common;
using Ixvotor.Core.Model.OI;
using Ixvotor.Core.Primitives.Interface;

namespace Ixvotor.Core.Primitives.Service
{
    public class SystemService : ISystem
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public ISystemCommandFactory CommandFactory { get; }

        /// <summary>
        /// Every sub-service created in the constructor shares this single context.
        /// </summary>
        public IFlowRunnerContext _Context => CommandFactory.Context;

        public IDCSetting DCSetting { get; }

        public ILoadBoardRelay LoadBoardRelay { get; }

        public ILog Log { get; }

        public ISiteManager SiteManager { get; }

        public SystemService(ISystemCommandFactory commandFactory)
        {
            CommandFactory = commandFactory;
            // CommandFactory must be assigned before this line, since _Context reads through it.
            DCSetting = new DCSettingService(new Ixvotor.Core.Primitives.Service.System.DCSettingCommandFactory(_Context));
            LoadBoardRelay = new LoadBoardRelayService(new Ixvotor.Core.Primitives.Service.System.LoadBoardRelayCommandFactory(_Context));
            SiteManager = new SiteManager(_Context);
            Log = _Context.Log;

        }

        public WaferInfo GetWaferInfo()
        {
            // Key固定，从Catalog中获取
            var result = _Context.FlowCatalog.GetObject<WaferInfo>("WAFER_INFORMATION");
            // A missing catalog entry yields an empty WaferInfo instead of null.
            if (result == null)
            {
                result = new WaferInfo();
            }
            return result;
        }

        public void Reset()
        {
            List<List<byte>> allResetByte = CommandFactory.GetSystemAllResetCmds();

            // Each reset command is converted to an array and sent separately, in the order the
            // factory returns them.
            foreach (List<byte> item in allResetByte)
            {
                _Context.Communicator.Send(item.ToArray());
            }
        }

        public void DigitalCardReset()
        {
            int k7Count = _Context.FlowConfiguration.MAX_K7_COUNT;
            List<byte[]> allresCode = CommandFactory.GetDigitalCardResetCmd(k7Count);
            foreach (byte[] res in allresCode)
            {
                _Context.Communicator.Send(res);
            }
        }

        public void Delay(int milliseconds)
        {
            // With a mock communicator the delay is skipped entirely and the call returns at once.
            if (!_Context.Communicator.IsMock)
                DelayHelper.Sleep(milliseconds, "Delay");
        }

        public void Delay(int milliseconds, DelayMode mode)
        {
            if (!_Context.Communicator.IsMock)
                DelayHelper.Sleep(milliseconds, mode, "Delay");
        }

        public void WaitSynchronization(global::System.Action action = null)
        {
            // Blocks until all slots reach this point, passing the optional action on to the wait
            // handler.
            _Context.FlowContext.WaitHandler.WaitAllSlotSynchronization(action, "WaitSynchronization");
        }

        public void SlotResourceMultiples()
        {
            var slotResourceMultiples = _Context.FlowConfiguration.SlotResourceMultiples;
            logger.Debug("SlotResourceMultiples={0}", slotResourceMultiples);
            // Synchronization happens only when the configuration flag is set; otherwise the call
            // just logs the flag.
            if (slotResourceMultiples)
                WaitSynchronization();
        }

    }
}
