namespace Ixvotor.Core.Hardware.Model
{
    /// <summary>
    /// Module byte of a packed command bag head (second head byte).
    /// </summary>
    public enum HardwareModuleType : byte
    {
        /// <summary>
        /// Flow bag of the pattern engine.
        /// </summary>
        NR_Module = 0xEE
    }
}
