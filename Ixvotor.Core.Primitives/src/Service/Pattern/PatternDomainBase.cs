/*
 * Base class for the pattern services of one flow runner. It keeps the IFlowRunnerContext and
 * exposes its slot, catalog, flow context, communicator, pattern context and pattern hardware as
 * read-through properties. It also offers events for messages, progress and errors, which derived
 * classes raise through the protected On... methods.
 */
using Ixvotor.Core.Communicate;
using Ixvotor.Core.Hardware.Interface;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Pattern;
using NLog;
using System;

namespace Ixvotor.Core.Primitives.Service.Pattern
{
    /// <summary>图案基类</summary>
    public abstract class PatternDomainBase
    {
        /// <summary>
        /// Static, so the one logger created for this base class is shared by every derived class.
        /// </summary>
        protected static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public IFlowRunnerContext FlowRunnerContext { get; }

        /// <summary>
        /// Each shortcut reads through FlowRunnerContext on every access, so it reflects the
        /// context's current values rather than a snapshot.
        /// </summary>
        public int SlotNo
        {
            get { return FlowRunnerContext.SlotNo; }
        }

        public IFlowCatalog FlowCatalog
        {
            get { return FlowRunnerContext.FlowCatalog; }
        }

        public IFlowContext FlowContext
        {
            get { return FlowRunnerContext.FlowContext; }
        }

        public ICommunicate Communicator
        {
            get { return FlowRunnerContext.Communicator; }
        }

        public PatternContext PatternContext
        {
            get { return FlowContext.PatternContext; }
        }

        public IPatternHardware PatternHardware
        {
            get { return FlowRunnerContext.Pattern.Hardware; }
        }

        #region

        public event EventHandler<string> MessageChanged;

        /// <summary>
        /// With no subscribers these helpers do nothing, so derived classes may call them
        /// unconditionally.
        /// </summary>
        protected void OnMessageChanged(string message)
        {
            if (MessageChanged != null)
                MessageChanged(this, message);
        }

        public event EventHandler<PatternDownProcessArgs> ProcessChanged;

        protected void OnProcessChanged(int index, int all)
        {
            if (ProcessChanged != null)
                ProcessChanged(this, new PatternDownProcessArgs(index, all));
        }

        public event EventHandler<Exception> ErrorOccured;

        protected void OnErrorOccured(Exception exception)
        {
            if (ErrorOccured != null)
                ErrorOccured(this, exception);
        }
        #endregion

        public PatternDomainBase(IFlowRunnerContext context)
        {
            FlowRunnerContext = context;
        }


    }
}
