/*
 * Runs each shmoo operation through the command factory between the optional PreSetup and
 * PostSetup callbacks carried by its parameter object. Result and VMinVMax also record the flow
 * status before the factory call and restore it in a finally block. PinMargin does not record or
 * restore flow status. FilterErrorCount passes straight through to the factory.
 */
using System.Threading;

using Ixvotor.Core.Model.Shmoo;
using Ixvotor.Core.Primitives.Interface;
using Ixvotor.Core.Primitives.Service.Shmoo;

namespace Ixvotor.Core.Primitives.Service
{
    public sealed class ShmooService :IShmoo
    {
        #region Autowired

        public ShmooCommandFactory CommandFactory { get; }

        #endregion

        #region ctor

        public ShmooService(ShmooCommandFactory commandFactory)
        {
            CommandFactory = commandFactory;
        }

        #endregion

        #region Interface

        public void PinMargin(PinMarginParameters pinMargin, bool IsWriteErrorCycle = false, CancellationToken token = default)
        {
            // PreSetup runs before the try, so if it throws, neither the factory call nor
            // PostSetup runs.
            pinMargin?.PreSetup?.Invoke();
            try
            {
                CommandFactory.PinMargin(pinMargin, IsWriteErrorCycle, token);
            }
            finally
            {
                // PostSetup runs in finally, so it still runs when the factory call throws or the
                // token is cancelled.
                pinMargin?.PostSetup?.Invoke();
            }
        }

        public void Result(ShmooParameters shmooParam, bool IsWriteErrorCycle = false, CancellationToken token = default)
        {
            shmooParam?.PreSetup?.Invoke();
            // Recording happens before the try, so RecoverFlowStatus in finally always has a saved
            // status to go back to.
            CommandFactory.RecordFlowCurrentStatus();
            try
            {
                CommandFactory.Result(shmooParam, IsWriteErrorCycle, token);
            }
            finally
            {
                // Restore and PostSetup run even if Result throws or is cancelled.
                CommandFactory.RecoverFlowStatus();
                shmooParam?.PostSetup?.Invoke();
            }
        }

        public void VMinVMax(VMinVMaxParameters vMinVMax, bool IsWriteErrorCycle = false, CancellationToken token = default)
        {
            vMinVMax?.PreSetup?.Invoke();
            CommandFactory.RecordFlowCurrentStatus();
            try
            {
                CommandFactory.VMinVMax(vMinVMax, IsWriteErrorCycle, token);
            }
            finally
            {
                // The flow status is restored before PostSetup, so PostSetup runs against the
                // recorded status, as it does in Result.
                CommandFactory.RecoverFlowStatus();
                vMinVMax?.PostSetup?.Invoke();
            }
        }

        public global::System.Collections.Generic.List<ShmooToolSliceResult> FilterErrorCount(int site, string[] pinNames, global::System.Collections.Generic.List<ShmooToolSliceResult> sourceResults, CancellationToken token = default)
            => CommandFactory.FilterErrorCount(site, pinNames, sourceResults, token);

        #endregion
    }
}
