using System;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// Slots that follow the master's sync clock, one bit per slot (bit 0 is slot 1).
    /// <see cref="ISlotSyncClockConnection.ConnectSlotSyncClock"/> takes the slots to connect and
    /// leaves the slots it connected.
    /// </summary>
    [Flags]
    public enum SlaveSlot
    {
        None = 0,
    }
}
