namespace Ixvotor.Core.Hardware.Command.ReadMemory
{
    /// <summary>
    /// Memory code of a log read (<see cref="HardwareOpcodes.READ_LOG"/>). Codes 2 and 3 are the
    /// frequency counters, which the callers give as numbers.
    /// </summary>
    public enum ReadMemoryType : byte
    {
        /// <summary>
        /// Error log: the failing cycles with their fail bitmaps.
        /// </summary>
        DCCapture = 0,

        /// <summary>
        /// Capture memory: the captured cycles with their pin states.
        /// </summary>
        DCUndCapture = 1
    }
}
