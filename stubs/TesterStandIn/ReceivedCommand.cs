// Part of TesterStandIn, the stand-in for the tester hardware (see TesterStandIn.cs).
using System;

namespace Ixvotor.Stubs.TesterStandIn
{
    /// <summary>
    /// One command as received (a bag counts once, and each command in it once more).
    /// </summary>
    public sealed class ReceivedCommand
    {
        public ReceivedCommand(int slotNo, byte[] bytes)
        {
            SlotNo = slotNo;
            Bytes = bytes;
        }

        public int SlotNo { get; }

        public byte[] Bytes { get; }

        /// <summary>
        /// The HardwareOpcodes name it was decoded as (or the name of a frame the Primitives build directly); null when
        /// unknown.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// The reply sent back.
        /// </summary>
        public byte[] Reply { get; internal set; }

        public override string ToString()
        {
            return $"slot {SlotNo} {Name ?? "?"} {BitConverter.ToString(Bytes, 0, Math.Min(Bytes.Length, 32))}{(Bytes.Length > 32 ? "..." : "")}";
        }
    }
}
