/*
 * Rejects every relay operation. Mode switching, switching pins to the digital card, to the PPMU
 * or open, batch creation and cloning each build an IxvotorException at Error level for the Relay
 * module with code "_40000", log it through the class's NLog logger and throw it. Only the
 * constructor and the three properties do anything else: they hold the command factory and read
 * Context and Hardware from it.
 */
using System;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Model.Relay;
using Ixvotor.Core.Hardware.Interface;

using Module = Ixvotor.Core.Globalization.Module;
using Level = Ixvotor.Core.Globalization.Level;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Globalization;
using Exception = System.Exception;
using NLog;

namespace Ixvotor.Core.Primitives.Service
{
    public sealed class NoneRelayService : IRelay, IService<IRelayCommandFactory, IRelayHardware>
    {
        public IRelayCommandFactory CommandFactory { get; }

        /// <summary>
        /// Context and Hardware are read through CommandFactory on each access, so both fail with
        /// NullReferenceException if a null factory was passed in.
        /// </summary>
        public IFlowRunnerContext Context => CommandFactory.Context;

        public IRelayHardware Hardware => CommandFactory.Hardware;

        public NoneRelayService(IRelayCommandFactory commandFactory)
        {
            this.CommandFactory = commandFactory;
        }
        public IRelay SwitchMode(RelayMode mode)
        {
            var ex = new IxvotorException(Level.Error, Module.Relay, "_40000", null);
            logger.Error(ex);
            throw ex;
        }
        public IRelay SwitchToDigitalCard(string[] pinNames)
        {
            var ex = new IxvotorException(Level.Error, Module.Relay, "_40000", null);
            logger.Error(ex);
            throw ex;
        }

        public IRelay SwitchToPPMU(string[] pinNames)
        {
            var ex = new IxvotorException(Level.Error, Module.Relay, "_40000", null);
            logger.Error(ex);
            throw ex;
        }

        public IRelay SwitchToOpen(string[] pinNames)
        {
            var ex = new IxvotorException(Level.Error, Module.Relay, "_40000", null);
            logger.Error(ex);
            throw ex;
        }

        /// <summary>
        /// No batch object is created, so batched relay work cannot start from this service.
        /// </summary>
        public IRelayBatch CreateBatch()
        {
            var ex = new IxvotorException(Level.Error, Module.Relay, "_40000", null);
            logger.Error(ex);
            throw ex;
        }

        public RelayInfo Clone(string relayName)
        {
            var ex = new IxvotorException(Level.Error, Module.Relay, "_40000", null);
            logger.Error(ex);
            throw ex;
        }

        /// <summary>
        /// Static and shared by all instances; NLog names it after the enclosing class.
        /// </summary>
        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();
    }
}
