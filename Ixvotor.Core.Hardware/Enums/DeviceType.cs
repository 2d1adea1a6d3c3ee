namespace Ixvotor.Core.Hardware.Enums
{
    /// <summary>
    /// Device byte of a packed command bag head (first head byte).
    /// </summary>
    public enum DeviceType : byte
    {
        /// <summary>
        /// Bag for the whole group of K7 FPGAs.
        /// </summary>
        Group = 0xFF
    }
}
