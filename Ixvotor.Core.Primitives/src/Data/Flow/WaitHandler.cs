using System;
using System.Collections.Concurrent;
using System.Threading;
using NLog;

namespace Ixvotor.Core.Data.Flow
{
    /// <summary>
    /// Synchronisation point of the slots of one flow. Each slot runs its test program on its own
    /// thread; a slot that reaches a named point waits there until every slot of the flow has
    /// reached it.
    /// </summary>
    public class WaitHandler
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly ConcurrentDictionary<string, Barrier> _barriers = new ConcurrentDictionary<string, Barrier>();

        /// <summary>
        /// Number of slots that run the flow.
        /// </summary>
        public int SlotCount { get; }

        public WaitHandler(int slotCount)
        {
            SlotCount = slotCount;
        }

        /// <summary>
        /// Waits until every slot of the flow has called this with the same name, then runs
        /// action (if any) on the calling slot's thread.
        /// </summary>
        public void WaitAllSlotSynchronization(Action action, string name)
        {
            var barrier = _barriers.GetOrAdd(name, _ => new Barrier(SlotCount));
            logger.Debug("WaitAllSlotSynchronization {0}: waiting for {1} slot(s)", name, SlotCount);
            barrier.SignalAndWait();
            action?.Invoke();
        }
    }
}
